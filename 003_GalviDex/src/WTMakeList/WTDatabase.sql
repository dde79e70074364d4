-- The suite's tables that WTMakeList reads and writes (PostgreSQL). Keys are not auto-incremented:
-- a new row's key is the table's largest key plus one.
CREATE TABLE AppSettings (Name varchar(50) PRIMARY KEY, Value varchar(255));
CREATE TABLE LanguageMessages (Module varchar(10), MsgId integer, Msg varchar(255), PRIMARY KEY (Module, MsgId));
CREATE TABLE AppUsers (AppUserId integer PRIMARY KEY, Name varchar(50) NOT NULL UNIQUE);
CREATE TABLE AppUserRoleLinks (AppUserId integer, UserRoleId integer, PRIMARY KEY (AppUserId, UserRoleId));
CREATE TABLE UserRoleRights (UserRoleId integer, RightName varchar(50), PRIMARY KEY (UserRoleId, RightName));
CREATE TABLE MatClasses (Nr integer PRIMARY KEY, DMC varchar(50));
CREATE TABLE Materials (Nr integer PRIMARY KEY, MatClassNr integer, Description varchar(100), Quality varchar(50), DIN varchar(50));
CREATE TABLE Machines (Nr integer PRIMARY KEY, Name varchar(50), TRelation boolean NOT NULL DEFAULT false, DisableToolLists smallint NOT NULL DEFAULT 0);
CREATE TABLE Tools (Nr integer PRIMARY KEY, Name varchar(100));
CREATE TABLE ToolLists (Nr integer PRIMARY KEY, Ident varchar(50) NOT NULL, Descript varchar(100), NCP varchar(50), Who varchar(50),
    "order" varchar(50), MachineNr integer, MaterialNr integer, MatClassNr integer);
CREATE TABLE ToolList (Nr integer PRIMARY KEY, ToolListNr integer NOT NULL, ToolNr integer NOT NULL, T integer, Revolver integer, Pos smallint,
    D integer, D2 integer, D3 integer, H integer, H2 integer, H3 integer, OperatingTime interval, Station integer, Orientation integer,
    Rem varchar(255), How varchar(255));
INSERT INTO AppSettings (Name, Value) VALUES ('MaterialField1', 'DIN');
