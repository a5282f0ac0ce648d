-- Limit 100 has a current version (1) and a kept snapshot (2); limit 200 (version 3) belongs to
-- procedure 500 through its relation only and has no approved drawdown.
INSERT INTO "LimitVersions" VALUES
  (1, 100, '6f1c2a7e-0000-4000-8000-000000000001', 'Alpha Holding', '2025-03-15', 12500000, 2500000, 15000000, 9876543.21, 'Collateral required', 500, NULL, '2025-01-01', NULL),
  (2, 100, '6f1c2a7e-0000-4000-8000-000000000001', 'Alpha Holding 2024', '2024-02-01', 10000000, 0, 10000000, 8000000, NULL, 500, '2024-12-31', '2024-01-01', '2024-12-31'),
  (3, 200, '6f1c2a7e-0000-4000-8000-000000000002', 'Beta Trading', NULL, 3000000, 1000000, 4000000, NULL, 'None', NULL, NULL, '2025-06-01', NULL);

INSERT INTO "EdlLimitVDrawdownVRels" VALUES
  (1, 1, 500, 2),
  (2, 1, 501, 1),
  (3, 3, 500, 1);

INSERT INTO "DrawdownVersions" VALUES
  (1, 1, 'Alpha Group', 'Alpha a.s.', 'C-001', '4', '2025-03-10', 'Loan', 'NWU1', 5000000, 1000000, 6000000, 4000000, 500000, 4500000, 1),
  (2, 1, 'Alpha Group', 'Alpha Leasing s.r.o.', 'C-002', '5', NULL, 'Leasing', 'NWU2', 3000000, 0, 3000000, 2000000, 0, 2000000, NULL),
  (3, 2, 'Alpha Group', 'Alpha Trade a.s.', 'C-003', '4', '2025-04-01', 'Guarantee', 'NWU1', 0, 750000, 750000, 0, 250000, 250000, 3),
  (4, 3, 'Beta Group', 'Beta Trading a.s.', 'C-010', '6', '2025-06-02', 'Overdraft', 'NWU3', 1000000, 1250000, 2250000, 800000, 900000, 1700000, 2);
