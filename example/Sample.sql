-- The sample database: the tables of the Inventory and Tickets searches, the resource tables of TICKET's
-- localized CATEGORY column, the workstations' asset properties, and the change log that incremental indexing reads.
create table WORKSTAT (WS_NUM integer primary key, WS_NAME varchar(50), MODEL varchar(50), LOCATION varchar(50));
create table TICKET (TICKET_ID integer primary key, TITLE varchar(100), DESCRIPTION varchar(500), CATEGORY varchar(50));

create table SystemResourceKeyHelper (SystemResourceKey integer primary key, TableName varchar(50), PKColumnName varchar(50), PKId integer, ColumnName varchar(50));
create table SystemResourceSetValue (SystemResourceKey integer, CultureName varchar(10), StringValue varchar(200));
create view v_SystemResourceSetValue as select SystemResourceKey, StringValue from SystemResourceSetValue where CultureName = 'en-US';

create table WORKSTATION_AUDIT_HISTORY (WorkstationAuditId integer primary key, WS_NUM integer, AuditDate varchar(30));
create table WORKSTATION_STICKY_COMPONENTS (WORKSTATIONSTICKYCOMPONENTID integer primary key, WS_NUM integer, CompositePropertyName varchar(100), ComponentDescription varchar(100), ComponentValue varchar(100));
create view "vWorkStatCompCurrent$Search" as
    select WS_NUM as ws_num, CompositePropertyName as compositepropertyname, ComponentDescription as componentdescription, ComponentValue as componentvalue
    from WORKSTATION_STICKY_COMPONENTS;

create table DBChangeLog (DBChangeLogId integer primary key, PkTableName varchar(50), PkValue varchar(50), InsertUpdateDeleteCode char(1));
create table DBChangeLogValue (DBChangeLogId integer, ColumnName varchar(50));
create view vDBChangeLogValue as
    select l.DBChangeLogId, l.PkTableName, l.PkValue, l.InsertUpdateDeleteCode, v.ColumnName
    from DBChangeLog l left join DBChangeLogValue v on v.DBChangeLogId = l.DBChangeLogId;
create view "vSearchColumns$Workstat" as
    select 'WORKSTAT' as TableName, 'WS_NAME' as ColumnName union all
    select 'WORKSTAT', 'MODEL' union all
    select 'WORKSTAT', 'LOCATION';

insert into WORKSTAT values (1, 'ACCT-PC01', 'Latitude 5440', 'Chicago');
insert into WORKSTAT values (2, 'HR-LAPTOP', 'ThinkPad T14', 'Springfield');
insert into WORKSTAT values (3, 'LAB-SERVER', 'PowerEdge R750', 'Chicago');

insert into WORKSTATION_STICKY_COMPONENTS values (1, 1, 'Memory.Size', 'Installed memory', '16GB');
insert into WORKSTATION_STICKY_COMPONENTS values (2, 2, 'OperatingSystem.Name', 'Operating system', 'Ubuntu');
insert into WORKSTATION_AUDIT_HISTORY values (1, 3, '2026-01-05');

insert into TICKET values (1, 'Printer jammed', 'The printer in Chicago jams on every page', 'CAT_HW');
insert into TICKET values (2, 'Password reset', 'Cannot sign in after holiday', 'CAT_ACCESS');
insert into TICKET values (3, 'Slow network', 'Springfield office network is slow', 'CAT_NET');

insert into SystemResourceKeyHelper values (1, 'TICKET', 'TICKET_ID', 1, 'CATEGORY');
insert into SystemResourceKeyHelper values (2, 'TICKET', 'TICKET_ID', 2, 'CATEGORY');
insert into SystemResourceSetValue values (1, 'en-US', 'Hardware');
insert into SystemResourceSetValue values (2, 'en-US', 'Accounts');

insert into DBChangeLog values (1, 'TICKET', '3', 'I');
