/*
 * Holds the fixed names, default values and SQL text for search indexing: configuration section,
 * parameter and attribute names, default sizes and result limits, and queries that read localized
 * column values, asset property values and change-log rows. The change-log queries return one row
 * per changed key with a single collapsed insert/update/delete code and its highest change id,
 * ordered by that id. The parameter names near the end match the @@ tokens in the queries, minus
 * the prefix.
 */
namespace BrariVan.Core.Search
{
	public static class SearchConstants
	{
		public const string GeneralSectionName = "General";
		public const string MaxResultsToReturnParameterName = "MaxResultsToReturn";
		public const string DatabaseIndexLocationParameterName = "DatabaseIndexLocation";
		public const string IndexConnectionStringParameterName = "IndexConnectionString";
		public const string DevelopmentNumRowsToIndexParameterName = "DevelopmentNumRowsToIndex";
		public const string DevelopmentEnablePerformanceCountersParameterName = "DevelopmentEnablePerformanceCounters";
		public const string IncrementalIndexBlockSizeParameterName = "IncrementalIndexBlockSize";
		public const string FullIndexBlockSizeParameterName = "FullIndexBlockSize";

		/// <summary>
		/// Defaults paired with the MaxResultsToReturn, IncrementalIndexBlockSize and
		/// FullIndexBlockSize parameter names above.
		/// </summary>
		public const int MaxResultsToReturnDefault = 999;
		public const int IncrementalIndexBlockSizeDefault = 200;
		public const int FullIndexBlockSizeDefault = 1000;

		/// <summary>
		/// Names for the search definitions section, its Table entries and their attributes.
		/// </summary>
		public const string SearchDefinitionsSectionName = "SearchDefinitions";
		public const string SearchesParameterName = "Searches";
		public const string TableParameterName = "Table";
		public const string TableNameAttributeName = "name";
		public const string TablePrimaryKeyAttributeName = "primaryKey";
		public const string TableColumnsAttributeName = "columns";
		public const string LocalizedTableColumnsAttributeName = "localizedColumns";
		public const string TableMaxRowsAttributeName = "maxRows";
		public const string IncludedSearchesParameterName = "IncludedSearches";

		public const string TablesSectionName = "Tables";

		public const string DTSearchWildcard = "*";

		/// <summary>
		/// Format placeholders: {0} is the primary key column, {1} the text column, {2} the table
		/// name (used both as the source table and as a quoted literal), {3} the key value. A
		/// resource-set value wins when present; otherwise the raw column comes back. For example,
		/// table T, key Id, column Name and value 5 read T.Name for Id = 5, or its localized text
		/// if one is mapped.
		/// </summary>
		public const string GetLocalizedColumnValuesSQL = @"select
    t.{0} as PKValue,
    case
        when systemResourceSetValue.stringValue is not null then systemResourceSetValue.stringValue
    else
        t.{1}
    end as LocalizedStringValue
from {2} t
    left join SystemResourceKeyHelper keyHelper
        on keyHelper.TableName = '{2}' and
    keyHelper.PKColumnName = '{0}' and
    keyHelper.PKId = t.{0} and
    keyHelper.ColumnName = '{1}'
    left join v_SystemResourceSetValue systemResourceSetValue
        on systemResourceSetValue.SystemResourceKey = keyHelper.SystemResourceKey
where t.{0} = {3}";
		public const string GetPropertyValuesForAssetSQL = @"select compositepropertyname,componentdescription,componentvalue from vWorkStatCompCurrent$Search WITH (NOLOCK) where ws_num = @@assetId";

		public const string LastDBChangeLogIdFileName = "LastDBChangeLogId.txt";

		public const string InventorySearchName = "Inventory";
		public const string WorkStatTableName = "WORKSTAT";
		public const string AuditTableName = "WORKSTATION_AUDIT_HISTORY";
		public const string StickyPropertyTableName = "WORKSTATION_STICKY_COMPONENTS";

		public const string GetDBChangeLogValuesByIdRangeSQL = @"select
	PkValue as SearchKey
	,min(InsertUpdateDeleteCode) as DIU
	,max(DBChangeLogId) as HighChangeLogId
from vDBChangeLogValue v WITH (NOLOCK)
where PkTableName = @@pkTableName
	and dbchangelogid > @@dbChangeLogId
group by
	PkValue
having not
	(
		max(case when InsertUpdateDeleteCode = 'D' then 1 else 0 end) = 1
		and
		max(case when InsertUpdateDeleteCode = 'I' then 1 else 0 end) = 1
	)
order by max(DBChangeLogId)";

		/// <summary>
		/// Same collapsing as the single-table query, but across every table, so it groups by table
		/// and key and returns the table name.
		/// </summary>
		public const string GetAllDBChangeLogValuesByIdRangeSQL = @"select
	PkValue as SearchKey
	,min(InsertUpdateDeleteCode) as DIU
	,max(DBChangeLogId) as HighChangeLogId
	,PkTableName
from vDBChangeLogValue v WITH (NOLOCK)
where dbchangelogid > @@dbChangeLogId
group by PkTableName, PkValue
having not
	(
		max(case when InsertUpdateDeleteCode = 'D' then 1 else 0 end) = 1
		and
		max(case when InsertUpdateDeleteCode = 'I' then 1 else 0 end) = 1
	)
order by max(DBChangeLogId)";


		/// <summary>
		/// Merges three sources under one WS_NUM key. WORKSTAT changes count only for columns
		/// listed in vSearchColumns$Workstat. Audit-history changes carry their code in
		/// WorkstationComponent_DIU, and sticky-component changes always report U there. min
		/// ignores the nulls each branch fills in. Each branch has its own id token, so the same
		/// value is bound three times.
		/// </summary>
		public const string GetDBChangeLogValuesByIdRangeForWorkStatSQL = @"select
	SearchKey
	,min(InsertUpdateDeleteCode) as DIU
	,min(WorkstationComponent_DIU) AS WorkstationComponent_DIU
	,max(DBChangeLogId) as HighChangeLogId
from
(
    select
        PkValue as SearchKey
        ,InsertUpdateDeleteCode
        ,null as WorkstationComponent_DIU 
        ,DBChangeLogId
    from vDBChangeLogValue v
    join vSearchColumns$Workstat s 
         on s.TableName = v.PkTableName 
         and s.ColumnName = v.ColumnName
        and v.PkTableName = 'WORKSTAT'
    where dbchangelogid > @@lastDBChangeLogId1
    union all
    select
        h.WS_NUM as SearchKey
        ,null as InsertUpdateDeleteCode
        ,InsertUpdateDeleteCode as WorkstationComponent_DIU 
        ,DBChangeLogId
    from WORKSTATION_AUDIT_HISTORY h
    join vDBChangeLogValue v 
         on PkValue = h.WorkstationAuditId
        and PkTableName = 'WORKSTATION_AUDIT_HISTORY'
    where dbchangelogid > @@lastDBChangeLogId2
    union all
    select
        c.WS_NUM as SearchKey
        ,null as InsertUpdateDeleteCode
        ,'U' as WorkstationComponent_DIU 
        ,DBChangeLogId
    from WORKSTATION_STICKY_COMPONENTS c
    join vDBChangeLogValue v 
         on PkValue = c.WORKSTATIONSTICKYCOMPONENTID
        and PkTableName = 'WORKSTATION_STICKY_COMPONENTS'  
    where dbchangelogid > @@lastDBChangeLogId3
) q
group by SearchKey
having not
(
    max(case when InsertUpdateDeleteCode = 'D' then 1 else 0 end) = 1
        and 
    max(case when InsertUpdateDeleteCode = 'I' then 1 else 0 end) = 1
)
order by max(DBChangeLogId) ";

		public const string GetMaxDBChangeLogIdSQL = "select max(DBChangeLogId) from DBChangeLog WITH (NOLOCK)";

		public const string AssetIdParameterName = "assetId";
		public const string DBChangeLogIdParameterName = "dbChangeLogId";
		public const string LastDBChangeLogId1ParameterName = "lastDBChangeLogId1";
		public const string LastDBChangeLogId2ParameterName = "lastDBChangeLogId2";
		public const string LastDBChangeLogId3ParameterName = "lastDBChangeLogId3";
		public const string PKTableNameParameterName = "pkTableName";

		public const string DeletionTempFilesLocationSuffix = "Temp";
	}
}
