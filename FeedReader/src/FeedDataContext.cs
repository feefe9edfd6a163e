/*
 * A LINQ to SQL context over the feed reader's tables: it exposes one queryable table per mapped
 * entity and wraps the database's stored procedures and scalar functions as methods. Every
 * constructor funnels into OnCreated, which points the context's SQL log at one static writer that
 * all instances share. Entity mappings come from attributes, read through a single static mapping
 * source unless a caller supplies its own.
 */
using System;
using System.Reflection;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Weltavex.ClientSite;

namespace FeedReader
{
    /// <summary>
    /// LINQ to SQL uses this name as the database name, for example when CreateDatabase runs
    /// against a connection that names no database.
    /// </summary>
    [Database(Name = "Feed")]
    public class FeedDataContext : DataContext
    {
        /// <summary>
        /// Static so that the attribute-derived model is built once and reused by every context
        /// that does not pass its own mapping source.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// A single writer shared by all contexts, so the SQL logged by concurrently used contexts
        /// ends up in the same writer.
        /// </summary>
        private static readonly DebuggerWriter DebugWriter = new DebuggerWriter();

        /// <summary>
        /// Reads the connection string from application settings each time a context is created.
        /// </summary>
        public FeedDataContext() : 
                base(global::FeedReader.Properties.Settings.Default.RSSConnectionString, mappingSource)
        {
            this.OnCreated();
        }

        public FeedDataContext(string connection) : 
                base(connection, mappingSource)
        {
            this.OnCreated();
        }

        public FeedDataContext(System.Data.IDbConnection connection) : 
                base(connection, mappingSource)
        {
            this.OnCreated();
        }

        /// <summary>
        /// The mappingSource parameter hides the static field, so this context and the next one use
        /// the caller's mapping instead of the shared one.
        /// </summary>
        public FeedDataContext(string connection, MappingSource mappingSource) : 
                base(connection, mappingSource)
        {
            this.OnCreated();
        }

        public FeedDataContext(System.Data.IDbConnection connection, MappingSource mappingSource) : 
                base(connection, mappingSource)
        {
            this.OnCreated();
        }

        /// <summary>
        /// GetTable returns the context's table for the entity type; queries written against it run
        /// only when they are enumerated.
        /// </summary>
        public Table<Folder> Folders
        {
            get
            {
                return this.GetTable<Folder>();
            }
        }

        public Table<Feed> Feeds
        {
            get
            {
                return this.GetTable<Feed>();
            }
        }

        public Table<FolderFeed> FolderFeeds
        {
            get
            {
                return this.GetTable<FolderFeed>();
            }
        }

        public Table<User> Users
        {
            get
            {
                return this.GetTable<User>();
            }
        }

        public Table<FeedItemRead> FeedItemReads
        {
            get
            {
                return this.GetTable<FeedItemRead>();
            }
        }

        public Table<FeedItem> FeedItems
        {
            get
            {
                return this.GetTable<FeedItem>();
            }
        }

        public Table<FeedItemRate> FeedItemRates
        {
            get
            {
                return this.GetTable<FeedItemRate>();
            }
        }

        /// <summary>
        /// ExecuteMethodCall uses reflection to read this method's Function and Parameter
        /// attributes, so argument order must match the parameter list and renaming an attribute's
        /// Name changes which database object is called.
        /// </summary>
        [System.Data.Linq.Mapping.FunctionAttribute(Name="dbo.GetFeedsForUpdate")]
        public ISingleResult<Feed> GetFeedsForUpdate([System.Data.Linq.Mapping.ParameterAttribute(Name="Count", DbType="Int")] System.Nullable<int> count)
        {
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), count);
            // The cast is safe only because the procedure is mapped to rows of Feed; such a result
            // can be enumerated once.
            return ((ISingleResult<Feed>)(result.ReturnValue));
        }

        [FunctionAttribute(Name="dbo.SetFeedItemRate")]
        public int SetFeedItemRate([ParameterAttribute(Name="UserName", DbType="NVarChar(256)")] string userName, [ParameterAttribute(Name="FeedItemId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> feedItemId, [ParameterAttribute(Name="Rate", DbType="SmallInt")] System.Nullable<short> rate)
        {
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), userName, feedItemId, rate);
            // The int is the stored procedure's return code, not a count of rows.
            return ((int)(result.ReturnValue));
        }

        [FunctionAttribute(Name="dbo.MarkFeedItemRead")]
        public int MarkFeedItemRead([ParameterAttribute(Name="UserName", DbType="NVarChar(256)")] string userName, [ParameterAttribute(Name="FeedItemId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> feedItemId)
        {
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), userName, feedItemId);
            return ((int)(result.ReturnValue));
        }

        /// <summary>
        /// IsComposable marks a SQL function, so it can be used inside a LINQ query and translated
        /// to SQL; a direct call runs a separate query.
        /// </summary>
        [FunctionAttribute(Name="dbo.IsFeedRead", IsComposable=true)]
        public System.Nullable<bool> IsFeedRead([ParameterAttribute(Name="UserId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> userId, [ParameterAttribute(Name="FeedItemId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> feedItemId)
        {
            return ((System.Nullable<bool>)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), userId, feedItemId).ReturnValue));
        }

        [FunctionAttribute(Name="dbo.GetFeedItemRate", IsComposable=true)]
        public System.Nullable<int> GetFeedItemRate([ParameterAttribute(Name="FeedItemId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> feedItemId)
        {
            return ((System.Nullable<int>)(this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), feedItemId).ReturnValue));
        }

        [FunctionAttribute(Name="dbo.Subscribe")]
        public int Subscribe([ParameterAttribute(Name="FolderId", DbType="UniqueIdentifier")] System.Nullable<System.Guid> folderId, [ParameterAttribute(Name="Url", DbType="NVarChar(256)")] string url)
        {
            IExecuteResult result = this.ExecuteMethodCall(this, ((MethodInfo)(MethodInfo.GetCurrentMethod())), folderId, url);
            return ((int)(result.ReturnValue));
        }
        private void OnCreated()
        {
            // Runs from every constructor, so logging is on for any context regardless of how it
            // was built.
            this.Log = DebugWriter;
        }
    }

}
