/*
 * Keeps an ordered static list of registered asset databases. Each one is wrapped in a holder that
 * indexes its item, level and entity prefabs by object name. A map from database id to holder
 * blocks duplicate ids. The standard database is loaded from Resources and registered first, so it
 * sits at index 0 unless removed; GetNullItemObject and GetBaseAssetDatabase read that slot.
 * Lookups walk the list in registration order and return the first match, optionally limited to
 * one database id. Only GetAssetGameObject triggers lazy setup; the other getters expect the
 * databases to exist already.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CL_AssetManager
{
    public List<M_Level> levelPrefabs;
    /// <summary>
    /// Set by Initialize; GetAssetManager and InitializeAssetManager create it on demand.
    /// </summary>
    public static CL_AssetManager instance;

    /// <summary>
    /// Guards Initialize, so a second call on the same object does nothing.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Pairs a database with the id it was registered under and a name index over three of its
    /// prefab lists.
    /// </summary>
    public class WKDatabaseHolder
    {
        public string id;
        public WKAssetDatabase database;

        /// <summary>
        /// Null until RefreshDictionary runs; AddNewDatabase builds it before the holder is stored,
        /// so stored holders can always be queried.
        /// </summary>
        private Dictionary<string,GameObject> assetDictionary;

        public void RefreshDictionary()
        {
            // Building a new dictionary each time drops names whose prefabs have since left the
            // lists.
            assetDictionary = new Dictionary<string, GameObject>();

            void FillObjectDictionaryFromList(List<GameObject> objectList)
            {
                foreach (GameObject obj in objectList)
                {
                    // First name wins: items are added before levels and entities, so an entity
                    // with an item's name is never reachable through this index.
                    if(!assetDictionary.ContainsKey(obj.name)) assetDictionary.Add(obj.name,obj);
                }
            }
            
            FillObjectDictionaryFromList(database.itemPrefabs);
            FillObjectDictionaryFromList(database.levelPrefabs);
            FillObjectDictionaryFromList(database.entityPrefabs);
        }
        
        /// <summary>
        /// The indexer throws KeyNotFoundException for an absent name, which is why callers test
        /// HasAssetInDictionary first.
        /// </summary>
        public GameObject GetAssetFromDictionary(string id){return assetDictionary[id];}
        public bool HasAssetInDictionary(string id){return assetDictionary.ContainsKey(id);}
    }

    /// <summary>
    /// The order here is the search priority for every lookup below.
    /// </summary>
    private static List<WKDatabaseHolder> databases;
    /// <summary>
    /// Holds the same holders keyed by id; AddNewDatabase and RemoveDatabase update it together
    /// with the list so the two stay in step.
    /// </summary>
    private static Dictionary<string, WKDatabaseHolder> activeDatabases;
    
    public void Initialize()
    {
        if (initialized)
            return;
        initialized = true;
        instance = this;
    }
    
    /// <summary>
    /// Searches only the name index, so denizen prefabs and other lists are not found here. With
    /// database "" or null every database is tried in order; with an id, all others are skipped.
    /// </summary>
    public static GameObject GetAssetGameObject(string name, string database = "")
    {
        if (instance == null || databases == null)
        {
            InitializeAssetManager();
        }

        //Check if contains desired dictionary
        bool isLookingInDesiredDictionary = database != "" && database != null;
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            
            if (activeDatabase.HasAssetInDictionary(name))
            {
                return activeDatabase.GetAssetFromDictionary(name);
            }
        }
        
        // A miss is logged and returned as null rather than thrown.
        Debug.LogWarning("Entity Not Found in Asset Database: " + name);
        return null;
    }

    /// <summary>
    /// Scans regionAssets by exact, case-sensitive asset name; unlike GetAssetGameObject it does
    /// not initialize, so databases must already be set up.
    /// </summary>
    public static M_Region GetRegionAsset(string name, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            
            foreach (M_Region region in activeDatabase.database.regionAssets)
            {
                if (region.name == name)
                {
                    return region;
                }
            }
        }
        return null;
    }
    
    public static M_Subregion GetSubregionAsset(string name, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;

            foreach (M_Subregion subregion in activeDatabase.database.subRegionAssets)
            {
                if (subregion.name == name)
                {
                    return subregion;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Both names are lowercased, so "Level_A" matches a prefab named "level_a"; the result is that
    /// prefab's M_Level component.
    /// </summary>
    public static M_Level GetLevelAsset(string name, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            foreach (GameObject level in activeDatabase.database.levelPrefabs)
            {
                if (level.name.ToLower() == name.ToLower())
                {
                    return level.GetComponent<M_Level>();
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// A gamemode matches on either its gamemodeName field or its asset name.
    /// </summary>
    public static M_Gamemode GetGamemodeAsset(string name, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            foreach (M_Gamemode gamemode in activeDatabase.database.gamemodeAssets)
            {
                if (gamemode.gamemodeName == name || gamemode.name == name)
                {
                    return gamemode;
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Disk data is matched by its id field, not by asset name.
    /// </summary>
    public static OS_DiskData GetDiskDataAsset(string id, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            foreach (OS_DiskData data in activeDatabase.database.diskData)
            {
                if (data.id == id)
                {
                    return data;
                }
            }
        }
        
        return null;
    }

    public static Sprite GetSpriteAsset(string name, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            foreach (Sprite sprite in activeDatabase.database.spriteAssets)
            {
                if (sprite.name == name) return sprite;
            }
        }

        return null;
    }
    /// <summary>
    /// Case-insensitive substring match: "fast" returns the first perk whose id contains it, such
    /// as "perk_fastrun", so database and list order decide between several candidates.
    /// </summary>
    public static Perk GetPerkAsset(string id, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            foreach (Perk data in activeDatabase.database.perkAssets)
            {
                if (data.id.ToLower().Contains(id.ToLower()))
                {
                    return data;
                }
            }
        }
        
        return null;
    }
    /// <summary>
    /// Matches on asset name.
    /// </summary>
    public static SessionEvent GetSessionEvent(string name, string database = "")
    {
        bool isLookingInDesiredDictionary = database != "" && database != null;
        
        foreach (WKDatabaseHolder activeDatabase in databases)
        {
            if (isLookingInDesiredDictionary && activeDatabase.id != database)continue;
            foreach (SessionEvent sessionEvent in activeDatabase.database.sessionEvents)
            {
                if (sessionEvent.name == name || sessionEvent.name == name)
                {
                    return sessionEvent;
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Requires at least one registered database; reads the first one only.
    /// </summary>
    public static GameObject GetNullItemObject()
    {
        return databases[0].database.nullItemObject;
    }
    
    /// <summary>
    /// Used to initialize the databases. This is called lazy-style when a function in the asset manager is accessed that requires the databases to be loaded.
    /// </summary>
    public static void InitializeDatabases()
    {
        // Later calls return at once, so the standard database is loaded at most once per list.
        if (databases != null) return;
       
        databases = new List<WKDatabaseHolder>();
       
        // Created together with the list, so activeDatabases exists whenever databases is
        // non-null.
        activeDatabases = new Dictionary<string, WKDatabaseHolder>();
        WKAssetDatabase standardWKAssetDatabase = Resources.Load<WKAssetDatabase>("WK_AssetDatabase");
        // The standard database registers under its own id field and, being first, lands at index
        // 0.
        AddNewDatabase(standardWKAssetDatabase.id, standardWKAssetDatabase);
    }
    
    /// <summary>
    /// Use to add a new database to the asset manager if its not already present.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="database"></param>
    public static void AddNewDatabase(string id, WKAssetDatabase database)
    {
        // Mutual recursion with InitializeDatabases: the first AddNewDatabase("mod", db) creates
        // the list and registers the standard database before "mod", so "mod" ends up at index 1.
        // If RemoveDatabase has emptied the list, InitializeDatabases returns early and the
        // standard database is not re-added.
        if (databases == null || databases.Count == 0) InitializeDatabases();
        // A duplicate id is ignored silently and the first registration is kept.
        if (activeDatabases.ContainsKey(id)) return;
        WKDatabaseHolder newDatabase = new WKDatabaseHolder()
        {
            id = id,
            database = database
        };
        // The name index is built before the holder is published to either collection.
        newDatabase.RefreshDictionary();
        CommandConsole.Log("Initialized Asset Database: " + id);
        activeDatabases.Add(id,newDatabase);
        databases.Add(newDatabase);
    }
    /// <summary>
    /// Use to get a specific database by name.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static WKAssetDatabase GetDatabase(string id)
    {
        // Does not trigger initialization; a missing database or missing setup is logged and
        // answered with null.
        if (databases != null)
        {
            if (activeDatabases.ContainsKey(id)) return activeDatabases[id].database;
            
            Debug.LogError("Error: No database of " + id + " found in database.");
            
            return null;
        }
        
        Debug.LogError("No databases found. Initialize databases before you attempt to call.");
        return null;
    }

    /// <summary>
    /// Removes the holder from both collections; an unknown id does nothing. Needs activeDatabases
    /// to exist.
    /// </summary>
    public static void RemoveDatabase(string id)
    {
        if(activeDatabases.ContainsKey(id))
        {
            WKDatabaseHolder removedDatabase = activeDatabases[id];
            activeDatabases.Remove(id);
            // Removal is by reference, and the remaining databases keep their relative order and
            // priority.
            databases.Remove(removedDatabase);
            CommandConsole.Log("Database " + id + " Removed.");
        }
    }
    
    /// <summary>
    /// Returns early only when both the instance and the databases exist; otherwise it loads the
    /// databases if needed and replaces the instance.
    /// </summary>
    public static void InitializeAssetManager()
    {
        if (instance != null && databases != null) return;
        InitializeDatabases();
        instance = new CL_AssetManager();
        instance.Initialize();
    }

    private static WKAssetDatabase GetStandardDatabaseAssetFromResources()
    {
        return Resources.Load<WKAssetDatabase>("WK_AssetDatabase");
    }

    /// <summary>
    /// Lazily builds the manager and databases on first use.
    /// </summary>
    public static CL_AssetManager GetAssetManager()
    {
        if (instance != null)
        {
            return instance;
        }
        
        InitializeAssetManager();
        
        return instance;
    }
    
    /// <summary>
    /// Index 0 is the first registered database, normally the standard one.
    /// </summary>
    public static WKAssetDatabase GetBaseAssetDatabase(){
        return databases[0].database;
    }

    /// <summary>
    /// Call after a database's prefab lists change, so GetAssetGameObject sees added or removed
    /// prefabs.
    /// </summary>
    public static void RefreshDatabaseList()
    {
        foreach (WKDatabaseHolder holder in databases){
            holder.RefreshDictionary();
        }
    }
    
    /// <summary>
    /// Builds a new database whose lists concatenate every registered database in registration
    /// order. Duplicates are kept and the source databases are left unchanged.
    /// </summary>
    public static WKAssetDatabase GetFullCombinedAssetDatabase()
    {
        // Each list is created fresh so the combined object shares no list instance with a source
        // database, and AddRange cannot alter them.
        WKAssetDatabase assetDatabase = new WKAssetDatabase();

        assetDatabase.denizenPrefabs = new List<GameObject>();
        assetDatabase.entityPrefabs = new List<GameObject>();
        assetDatabase.itemPrefabs = new List<GameObject>();
        assetDatabase.levelPrefabs = new List<GameObject>();
        assetDatabase.regionAssets = new List<M_Region>();
        assetDatabase.subRegionAssets = new List<M_Subregion>();
        assetDatabase.gamemodeAssets = new List<M_Gamemode>();
        assetDatabase.perkAssets = new List<Perk>();
        assetDatabase.diskData = new List<OS_DiskData>();
        assetDatabase.sessionEvents = new List<SessionEvent>();
        assetDatabase.spriteAssets = new List<Sprite>();

        foreach (WKDatabaseHolder holder in databases)
        {
            assetDatabase.denizenPrefabs.AddRange(holder.database.denizenPrefabs);
            assetDatabase.entityPrefabs.AddRange(holder.database.entityPrefabs);
            assetDatabase.itemPrefabs.AddRange(holder.database.itemPrefabs);
            assetDatabase.levelPrefabs.AddRange(holder.database.levelPrefabs);
            assetDatabase.regionAssets.AddRange(holder.database.regionAssets);
            assetDatabase.subRegionAssets.AddRange(holder.database.subRegionAssets);
            assetDatabase.gamemodeAssets.AddRange(holder.database.gamemodeAssets);
            assetDatabase.perkAssets.AddRange(holder.database.perkAssets);
            assetDatabase.diskData.AddRange(holder.database.diskData);
            assetDatabase.sessionEvents.AddRange(holder.database.sessionEvents);
            assetDatabase.spriteAssets.AddRange(holder.database.spriteAssets);
        }
        
        return assetDatabase;
    }
}
