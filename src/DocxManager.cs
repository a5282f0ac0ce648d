using cz.ctgroup.LibOpenXML.DocxElement;
using cz.ctgroup.OpenXML.LibXLSX;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using static cz.ctgroup.OpenXML.LibXLSX.DOCX;

namespace EDL.Export
{
    public class DocxManager
    {
        /// <summary>
        /// One static map shared by every DocxManager instance and every thread. Dictionary is not
        /// thread-safe, so every read and write of it holds its lock.
        /// </summary>
        private static readonly Dictionary<string, DOCX> mDocxCache = new Dictionary<string, DOCX>();
        private static Dictionary<string, DOCX> DocxCache
        {
            get
            {
                // Made once with the class, so every thread sees the same map.
                return mDocxCache;
            }
        }

        /// <summary>
        /// Najde worddokument v cachi pod daným sessinid  
        /// </summary>
        /// <param name="SessionID">klíč dokumentu v cache</param> 
        /// <returns>worddokument daný sessinid</returns> 
        private DOCX GetWord(string SessionID)
        {
            try
            {
                //vrátí daný worddokument
                DOCX ret;
                lock (DocxCache) ret = DocxCache[SessionID];

              
                if (ret != null)
                    return ret;
                else
                    throw new Exception("Platnost session vypršela");
            }
            catch (Exception ex)
            {
                throw new Exception("Platnost session vypršela", ex);
            }
        }

        /// <summary>
        /// Vytvoří nový word z daného šablonového souboru  
        /// </summary>
        /// <param name="templateName">název šablonového souboru</param>
        /// <returns>sessionID dokumentu v cachi</returns> 
        public string CreateWord(string templateName)
        {
            try
            {
                //vytvoří worddokument z daného šablonového souboru a přidá jej do cache
                var docx = new DOCX(ConfigurationManager.AppSettings["OpenXmlTemporaryDirectory"], ConfigurationManager.AppSettings["OpenXmlTemplateDirectory"],templateName);
                // Add throws if the key is already present, so a DOCX whose SessionID repeats an
                // existing one is never cached and its caller gets the exception instead.
                lock (DocxCache) DocxCache.Add(docx.SessionID, docx);

                //vrátí její sessionID z cache
                return docx.SessionID; 
            }
            catch (Exception ex)
            {
                // Rethrowing rebuilds the exception with the same message but a plain Exception
                // type; callers cannot catch by the original type, but can read it from
                // InnerException.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Otevře word dokument  
        /// </summary>
        /// <param name="fileContent">obsa soubru</param>
        /// <returns>sessionID dokumentu v cachi</returns> 
        public string OpenWord(byte[] fileContent)
        {
            try
            {
                // Unlike CreateWord, this reads no template directory; the document is built from
                // the given bytes, and only the temporary directory is read from configuration.
                var docx = new DOCX(ConfigurationManager.AppSettings["OpenXmlTemporaryDirectory"], fileContent);
                lock (DocxCache) DocxCache.Add(docx.SessionID, docx);

                //vrátí její sessionID z cache
                return docx.SessionID;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Nahradí plasceholdery daného dokumentu odpovídajícími hodnotami  
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param>
        /// <param name="keys">pole plasceholderů</param>
        /// <param name="values">pole odpovídajících hodnot jim odpovídajících </param>
        public void Susbstitute(string SessionID, string[] keys, string[] values)
        {
            // Keys and values are paired by index, so both arrays must have equal length. For keys
            // {"A","B"} and values {"1","2"}, the dictionary becomes A→1, B→2.
            if (keys.Length != values.Length)
                throw new Exception("Keys and valeus must be in exact length");

            Dictionary<string, string> dic = new Dictionary<string, string>();

            // Empty arrays give an empty dictionary, which is still passed to Substitute.
            for (int i = 0; i < keys.Length; i++)
            {
                // A repeated key throws ArgumentException from Dictionary.Add before any
                // substitution runs, so the document stays unchanged. A null key also throws.
                dic.Add(keys[i], values[i]);
            }

            GetWord(SessionID).Substitute(dic);
        }

        /// <summary>
        /// Nahradí plasceholdery daného dokumentu odpovídajícími hodnotami uvedenými v tabulce  
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param>
        /// <param name="KeyValueTable">tabulka s hodnotami(sloupecek klíč-string, sloupeček hodnota -string)</param>
        public void Susbstitute2(string SessionID, DataTable KeyValueTable)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            // The table needs columns named exactly "key" and "value"; a missing column throws. A
            // DBNull cell becomes an empty string through ToString, and a repeated key throws
            // before the document is touched.
            foreach (DataRow row in KeyValueTable.Rows)
            {
                dic.Add(row["key"].ToString(), row["value"].ToString());
            }

            GetWord(SessionID).Substitute(dic);
        }

        /// <summary>
        /// Přidá tabulku na místo plasceholderu v dokumentu  
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="TemplateName">název tabulkového šablonového souboru</param>
        /// <param name="PlaceMark">názvu placeholderu</param>
        /// <param name="data">hodnoty tabulky</param>
        /// <param name="Header">jedná se o hlavičku</param>
        public void AddTable(string SessionID,string TemplateName, string PlaceMark , DataTable data, bool Header)
        {
            GetWord(SessionID).AddTable(TemplateName,PlaceMark, data,Header);
        }

        public void AddTable2(string SessionID, string TemplateName, string PlaceMark, DataSet data, bool Header)
        {
             // Only the first table of the DataSet is used; any other tables are ignored, and a
             // DataSet with no tables throws.
             GetWord(SessionID).AddTable(TemplateName, PlaceMark, data.Tables[0], Header);
        }


        /// <summary>
        /// Přidá tabulku na místo plasceholderu v dokumentu  
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="PlaceMark">názvu placeholderu</param>
        /// <param name="ActualTable">Table of docx dll</param>
        public void CreateTable(string SessionID, string PlaceMark, Table ActualTable)
        {
            GetWord(SessionID).CreateTable(PlaceMark, ActualTable);
        }

        public void CreateParagraph(string SessionID, string PlaceMark, cz.ctgroup.LibOpenXML.DocxElement.Paragraph ActualParagraph)
        {
            GetWord(SessionID).CreateParagraph(PlaceMark, ActualParagraph);
        }

        /// <summary>
        /// Přidá řádku do tabulky známé podle regionu, texty buněk a ohraničení , CopyLastBorder nastavi ohraněni buněk stejně jako v poslední bunce , obtejne castecne MS problem vkládaní dokument uvnitř ocx setter
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="PlaceMark">názvu placeholderu</param>
        /// <param name="Texts">texty bunek </param>
        /// <param name="Borders">ohraničení bunek , pokud je pole bordnu menší je než pole textu tak ocx plni prázdne bunku správným ohraničením</param>
        /// <param name="CopyLastBorder">nastavi ohraněni buněk stejně jako v poslední bunce , obtejne castecne MS problem vkládaní dokument uvnitř ocx setter</param>
        public void AddTableRow(string SessionID, string PlaceMark, string[] Texts, CellBorder[] Borders, bool CopyLastBorder)
        {
            GetWord(SessionID).AddTableRow(PlaceMark, Texts, Borders, CopyLastBorder);
        }

        /// <summary>
        /// Přidá řádku do tabulky známé podle regionu, texty buněk a ohraničení , CopyLastBorder nastavi ohraněni buněk stejně jako v poslední bunce , obtejne castecne MS problem vkládaní dokument uvnitř ocx setter
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="PlaceMark">názvu placeholderu</param>
        /// <param name="PlaceMarkBeforeAdd">tabulka s pridanym textem bude vlozena pred vybranym placeholderem</param>
        /// <param name="Texts">texty bunek </param>
        /// <param name="Borders">ohraničení bunek , pokud je pole bordnu menší je než pole textu tak ocx plni prázdne bunku správným ohraničením</param>
        /// <param name="CopyLastBorder">nastavi ohraněni buněk stejně jako v poslední bunce , obtejne castecne MS problem vkládaní dokument uvnitř ocx setter</param>

        public void AddTableRow(string SessionID,string PlaceMark, string PlaceMarkBeforeAdd, string[] Texts, CellBorder[] Borders, bool CopyLastBorder)
        {
          GetWord(SessionID).AddTableRow(PlaceMark,PlaceMarkBeforeAdd, Texts, Borders, CopyLastBorder);
        }

        /// <summary>
        /// Zmena barvy bunky v samostatnem samostatem sloupci a v cele radku 
        /// </summary>
        public void AddTableRowShade(string SessionID, string PlaceMark, string[] Texts, CellBorder[] Borders, bool CopyLastBorder, string Shade)
        {
            GetWord(SessionID).AddTableRowShade(PlaceMark, Texts, Borders, CopyLastBorder, Shade);
        }

        /// <summary>
        /// Zmena barvy bunky v samostatnem samostatem sloupci a v cele radku 
        /// </summary>
        public void AddTableRowShade(string SessionID, string PlaceMark, string PlaceMarkBeforeAdd, string[] Texts, CellBorder[] Borders, bool CopyLastBorder, string Shade)
        {
            GetWord(SessionID).AddTableRowShade(PlaceMark, PlaceMarkBeforeAdd, Texts, Borders, CopyLastBorder, Shade);
        }

        /// <summary>
        /// Smaže tabulku známé podle regionu
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="TemplateName">název tabulkového šablonového souboru</param>
        public void DeleteTableTemplate(string SessionID, string TemplateName)
        {
            GetWord(SessionID).DeleteTableTemplate(TemplateName);
        }

        /// <summary>
        /// Smaže rádek tabulky známé podle regionu
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="TemplateName">název region rádku tabulkového šablonového souboru</param>
        public void DeleteTableRowTemplate(string SessionID, string TemplateName)
        {
            GetWord(SessionID).DeleteTableRowTemplate(TemplateName);
        }

        /// <summary>
        /// Smaže uvedený bookmark a jeho obsah.
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="BookmarkName">název bookmarku na mazání</param> 
        public void RemoveBookmarkNodes(string SessionID, string BookmarkName)
        {
            GetWord(SessionID).RemoveBookmarkNodes(BookmarkName);
        }
        /// <summary>
        /// Přidá text na místo stávajícího text, zachová všechny parametry text stávajícího textu .  
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="PlaceMark">název placeholderu s textem pro doplneni</param>
        /// <param name="Text">vkládaný text</param>
        public void AddText(string SessionID, string PlaceMark, params string[] Text)
        {

            GetWord( SessionID).AddText(PlaceMark, Text);
        }

        public void AddTextDiff(string SessionID, string PlaceMark, string[] Text,bool oneParagraph)
        {
            GetWord(SessionID).AddTextDiff(PlaceMark, Text,oneParagraph);
        }

        /// <summary>
        /// Přidá text na místo stávajícího text, , umožňuje vkládat formátovaný text z paragraph
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <param name="PlaceMark">název placeholderu s textem pro doplneni</param>
        /// <param name="Text">vkládaný text</param>
        public void AddText2(string SessionID, string PlaceMark, params DOCX.Paragraph[] Text)
        {
            GetWord(SessionID).AddText(PlaceMark, Text);
        }

        /// <summary>
        /// Zjisti zda se bookmarky v dokumentu nachazi.
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param>
        /// <param name="names">názvy bookmarků</param>
        public bool CheckBookMarks(string SessionID, string[] names)
        {
            // Each call resolves the session afresh through GetWord, so an expired or closed
            // session throws instead of returning false.
            return GetWord(SessionID).CheckBookmarks(names);
        }



        /// <summary>
        /// Vlozi obsah bookmarku z jineho dokumentu pred dany placemark
        /// </summary>
        /// <param name="SessionID">id cilového dokumentu v cache</param>
        /// <param name="SessionIDBookMark">id dokumentu s bookmarkem v cache</param>
        /// <param name="BookMark">název bookmarku</param>
        /// <param name="PlaceMark">název placeholderu</param>
        public void InsertBeforePlacemark(string SessionID, string SessionIDBookMark, string BookMark, string PlaceMark)
        {
            // Both documents must still be in the cache. The bookmark source is looked up by its
            // own session key and is neither removed nor closed here.
            GetWord(SessionID).InsertBeforePlacemark(GetWord(SessionIDBookMark), BookMark, PlaceMark);
        }

        /// <summary>
        /// Vlozi obraz pred dany placemark
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param>
        /// <param name="Bookmark">název bookmarku</param>
        /// <param name="placemark">název placeholderu</param>
        /// <param name="imageData">data obrazu</param>
        public void InsertImage(string SessionID, string Bookmark, string placemark, byte[] imageData)
        {
            GetWord(SessionID).InsertImage(Bookmark, placemark, imageData);
        }

        /// <summary>
        /// Vlozi obraz pred dany placemark
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param>
        /// <param name="Bookmark">název bookmarku</param>
        /// <param name="placemark">název placeholderu</param>
        /// <param name="imageData">data obrazu</param>
        /// <param name="width">šířka obrazu</param>
        /// <param name="height">výška obrazu</param>
        public void InsertImage(string SessionID, string Bookmark, string placemark, byte[] imageData, double width, double height)
        {
            GetWord(SessionID).InsertImage(Bookmark, placemark, imageData, width, height);
        }

        /// <summary>
        /// vloží pagebraek před placemark;
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param>
        /// <param name="PlaceMark">název placeholderu</param>
        public void InsertPageBreakBeforePlacemark(string SessionID, string PlaceMark)
        {
            GetWord(SessionID).InsertPageBreakBeforePlacemark(PlaceMark);
        }


        /// <summary>
        /// Nastavení OpenXmlovského stylu 
        /// </summary>
        public void SetParagraphStyle(string SessionID, string PlaceMark, string StyleName)
        {
            GetWord(SessionID).SetParagraphStyle(PlaceMark,StyleName);
        }

        /// <summary>
        /// Pridame text do zapati 
        /// </summary>
        public void TextToFooter(string SessionId,string PlaceMark, string NewText)
        {
            GetWord(SessionId).TextToFooter(PlaceMark, NewText);
        }

        /// <summary>
        /// Smaze placemark grunt na zaklade paragraphu 
        /// </summary>
        public void DeletePlaceMark( string SessionID, string PlaceMark)
        {
            GetWord(SessionID).DeletePlaceMark(PlaceMark);
        }
        /// <summary>
        /// Smaze placemark uvnitr paragraphu
        /// </summary>
        public void DeletePlaceMarkInsideParagraph(string SessionID, string PlaceMark)
        {
            GetWord(SessionID).DeletePlaceMarkInsideParagraph(PlaceMark);
        }
        /// <summary>
        /// Získej docx soubor v byte[] , nutno volat po skončení práce s dokumentem . Nakonec dojde k odstranění dokumentu z cache.
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        /// <returns>byte[] buffer s obsahem word dokumentu</returns>
        public byte[] GetDocxFile(string SessionID)
        {
            try
            {
                //získá byte[] obsah wordu;
                byte[] ret = GetWord(SessionID).GetOpenXMLFile();

                
                //uvolní světu wordobjvdokumentoývj a removne ze systémové cache  
                lock (DocxCache) DocxCache.Remove(SessionID);

                // Callers must call GetDocxFile or CloseWord for every created session, because
                // nothing else evicts entries and each document stays in memory until then.
                return ret;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
    

        /// <summary>
        /// Zavře word dokement a uvolní jej z cache 
        /// </summary>
        /// <param name="SessionID">id dokumentu v cache</param> 
        public void CloseWord(string SessionID)
        {
            try
            {
                //uvolní světu wordobjvdokumentoývj a removne ze systémové cache  
                lock (DocxCache) DocxCache.Remove(SessionID);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
