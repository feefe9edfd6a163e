-- The Feed database in PostgreSQL's SQL: the tables that FeedDataContext maps and the routines it calls.
CREATE SCHEMA dbo;

CREATE TABLE dbo."User" (
  "Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  "Name" text NOT NULL UNIQUE);

CREATE TABLE dbo."Folder" (
  "Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  "UserId" uuid NOT NULL REFERENCES dbo."User",
  "Name" text NOT NULL);

CREATE TABLE dbo."Feed" (
  "Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  "Title" text,
  "Link" text NOT NULL UNIQUE,
  "Description" text,
  "ImageUrl" text,
  "PublicationDate" timestamp,
  "UpdateDate" timestamp);

CREATE TABLE dbo."FolderFeed" (
  "FolderId" uuid REFERENCES dbo."Folder",
  "FeedId" uuid REFERENCES dbo."Feed",
  PRIMARY KEY ("FolderId", "FeedId"));

CREATE TABLE dbo."FeedItem" (
  "Id" uuid PRIMARY KEY DEFAULT gen_random_uuid(),
  "FeedId" uuid NOT NULL REFERENCES dbo."Feed",
  "Title" text,
  "Link" text,
  "Description" text,
  "Author" text,
  "Date" timestamp NOT NULL,
  "LocalId" uuid NOT NULL);

CREATE TABLE dbo."FeedItemRead" (
  "UserId" uuid REFERENCES dbo."User",
  "FeedItemId" uuid REFERENCES dbo."FeedItem",
  PRIMARY KEY ("UserId", "FeedItemId"));

CREATE TABLE dbo."FeedItemRate" (
  "UserId" uuid REFERENCES dbo."User",
  "FeedItemId" uuid REFERENCES dbo."FeedItem",
  "Rate" smallint NOT NULL,
  PRIMARY KEY ("UserId", "FeedItemId"));

-- Up to Count feeds (all when null), updated longest ago first, each stamped as updated now.
CREATE FUNCTION dbo."GetFeedsForUpdate"("Count" int) RETURNS SETOF dbo."Feed" AS $$
  UPDATE dbo."Feed" SET "UpdateDate" = now()
  WHERE "Id" IN (SELECT "Id" FROM dbo."Feed" ORDER BY "UpdateDate" NULLS FIRST LIMIT $1)
  RETURNING *
$$ LANGUAGE sql;

-- Puts the feed with that link into the folder once; an unknown link becomes a new feed first.
CREATE FUNCTION dbo."Subscribe"("FolderId" uuid, "Url" text) RETURNS int AS $$
  INSERT INTO dbo."Feed" ("Link") VALUES ($2) ON CONFLICT DO NOTHING;
  INSERT INTO dbo."FolderFeed" SELECT $1, "Id" FROM dbo."Feed" WHERE "Link" = $2 ON CONFLICT DO NOTHING;
  SELECT 0
$$ LANGUAGE sql;

-- Records the user's rate of the entry, replacing an earlier one; 1 when no user has that name.
CREATE FUNCTION dbo."SetFeedItemRate"("UserName" text, "FeedItemId" uuid, "Rate" smallint) RETURNS int AS $$
  WITH u AS (SELECT "Id" FROM dbo."User" WHERE "Name" = $1),
  r AS (INSERT INTO dbo."FeedItemRate" SELECT "Id", $2, $3 FROM u
        ON CONFLICT ("UserId", "FeedItemId") DO UPDATE SET "Rate" = EXCLUDED."Rate")
  SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$ LANGUAGE sql;

-- The sum of the rates users gave the entry.
CREATE FUNCTION dbo."GetFeedItemRate"("FeedItemId" uuid) RETURNS int AS $$
  SELECT sum("Rate")::int FROM dbo."FeedItemRate" WHERE "FeedItemId" = $1
$$ LANGUAGE sql;

-- Records once that the user read the entry; 1 when no user has that name.
CREATE FUNCTION dbo."MarkFeedItemRead"("UserName" text, "FeedItemId" uuid) RETURNS int AS $$
  WITH u AS (SELECT "Id" FROM dbo."User" WHERE "Name" = $1),
  r AS (INSERT INTO dbo."FeedItemRead" SELECT "Id", $2 FROM u ON CONFLICT DO NOTHING)
  SELECT CASE WHEN EXISTS (SELECT 1 FROM u) THEN 0 ELSE 1 END
$$ LANGUAGE sql;

-- Whether that user read the entry.
CREATE FUNCTION dbo."IsFeedRead"("UserId" uuid, "FeedItemId" uuid) RETURNS boolean AS $$
  SELECT EXISTS (SELECT 1 FROM dbo."FeedItemRead" WHERE "UserId" = $1 AND "FeedItemId" = $2)
$$ LANGUAGE sql;
