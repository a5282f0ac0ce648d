-- The EDL tables, named as EdlEntities maps them.
DROP TABLE IF EXISTS "DrawdownVersions", "EdlLimitVDrawdownVRels", "LimitVersions";

CREATE TABLE "LimitVersions" (
  "Id" bigint PRIMARY KEY,
  "LimitId" bigint,
  "LimitUid" uuid NOT NULL,
  "GccName" text,
  "ApprovalDate" timestamp,
  "ExistingEur" numeric,
  "ChangeEur" numeric,
  "NewEur" numeric,
  "ArlActualEur" numeric,
  "EdlRestrictionsConditions" text,
  "EssProcedureId" bigint,
  "SnapshotDate" timestamp,
  "ValidFrom" timestamp NOT NULL,
  "ValidTo" timestamp
);

CREATE TABLE "EdlLimitVDrawdownVRels" (
  "Id" bigint PRIMARY KEY,
  "LimitVersionId" bigint NOT NULL REFERENCES "LimitVersions",
  "EssProcedureId" bigint NOT NULL,
  "EssProcedureStateCcId" bigint NOT NULL
);

CREATE TABLE "DrawdownVersions" (
  "Id" bigint PRIMARY KEY,
  "EdlLimitVDrawdownVRelId" bigint NOT NULL REFERENCES "EdlLimitVDrawdownVRels",
  "Gcc" text,
  "Partners" text,
  "Coconut" text,
  "Rating" text,
  "ApprovalDate" timestamp,
  "ProductName" text,
  "Nwu" text,
  "ExistingEur" numeric,
  "ChangeEur" numeric,
  "ExistingPlusProposal" numeric,
  "ExistingArlForEdlEur" numeric,
  "ChangeArlForEdl" numeric,
  "NewArlForEdlEur" numeric,
  "EdlStandpointNewId" bigint
);
