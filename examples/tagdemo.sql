-- Example source database for both programs (MariaDB): document/tag rows for the Tag Link
-- Synchronizer, tag rows with action and result columns for the Tag Synchronizer, and the stored
-- procedure that the ExportDB step runs. Loaded by .ci/run; see README.
CREATE DATABASE IF NOT EXISTS tagdemo;
USE tagdemo;

DROP TABLE IF EXISTS taglinks;
CREATE TABLE taglinks (
  DocNumber VARCHAR(50),
  TagNumbers VARCHAR(200),
  RefName VARCHAR(50),
  Modified DATETIME
);
INSERT INTO taglinks VALUES
  ('D-100', 'P-101;P-102', 'Pump link', '2020-01-10 08:00:00'),
  ('D-200', 'V-201', '', '2020-01-10 08:00:00'),
  ('D-200', 'X-999', '', '2020-01-10 08:00:00');

DROP TABLE IF EXISTS tags;
CREATE TABLE tags (
  TagNumber VARCHAR(50),
  TagType VARCHAR(50),
  Description VARCHAR(200),
  Area VARCHAR(50),
  SubFolder VARCHAR(100),
  Version VARCHAR(10),
  ContentFile VARCHAR(200),
  Action VARCHAR(10),
  Result VARCHAR(50),
  Modified DATETIME
);
INSERT INTO tags VALUES
  ('P-101', 'Pump', 'Feed pump, renewed', 'Area/1', '\\Area1', '2', 'examples/content/P-101.txt', 'U', NULL, '2020-01-10 08:00:00'),
  ('P-301', 'Pump', 'New booster pump', 'Area/3', '\\Area3', '1', '', 'A', NULL, '2020-01-10 08:00:00'),
  ('V-201', 'Valve', 'Old valve', 'Area/2', '', '', '', 'R', NULL, '2020-01-10 08:00:00'),
  ('Q-404', 'Valve', 'Unknown action', 'Area/4', '', '', '', 'Z', NULL, '2020-01-10 08:00:00');

DROP TABLE IF EXISTS export_log;
CREATE TABLE export_log (RunAt DATETIME);

DROP PROCEDURE IF EXISTS export_documents;
CREATE PROCEDURE export_documents() INSERT INTO export_log VALUES (NOW());

CREATE USER IF NOT EXISTS 'tagsync'@'localhost' IDENTIFIED BY 'tagsync';
GRANT ALL PRIVILEGES ON tagdemo.* TO 'tagsync'@'localhost';
GRANT ALL PRIVILEGES ON `tagtest%`.* TO 'tagsync'@'localhost';
