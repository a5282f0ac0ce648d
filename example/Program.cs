// The start: writes an EDL export from the EDL database to a .docx.
// Usage: limit ID OUT | limits ID,ID OUT | procedure ID [INPUT.docx] OUT
using System;
using System.IO;
using System.Linq;

using EDL.Export;

EdlLimitDetailExport lExport = new EdlLimitDetailExport();
byte[] lFile;
switch (args[0])
{
  case "limit":
    lFile = lExport.GetEdlExport(long.Parse(args[1]));
    break;
  case "limits":
    lFile = lExport.GetEdlExport(args[1].Split(',').Select(long.Parse).ToArray());
    break;
  case "procedure":
    lFile = lExport.GetEdlExportByEssProcId(long.Parse(args[1]), args.Length > 3 ? File.ReadAllBytes(args[2]) : null);
    break;
  default:
    Console.WriteLine("Usage: limit ID OUT | limits ID,ID OUT | procedure ID [INPUT.docx] OUT");
    return;
}
File.WriteAllBytes(args[^1], lFile);
Console.WriteLine($"{args[^1]}: {lFile.Length} bytes");
