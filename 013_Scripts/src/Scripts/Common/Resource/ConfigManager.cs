/*
 * Loads CSV tables into typed config objects and indexes them by ID. Table names are registered
 * with a row type in the static ms_CsvFileClassDic. LoadAllConfig then creates a CSVConfig per
 * entry, which asks AssetSpawnManager for the text asset and parses it in LoadCallback, so
 * IsAllLoaded must report true before lookups return data. CsvHelper and CsvTable split the text
 * into a title row and data rows. CSVConfig.ReadData then uses reflection to fill each public
 * property of the row type from the column with the same name, and lookups find a table by exact
 * row type and an entry by ID or by property value.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;

namespace Engine.Resource
{
	public class TemplateConfig : BaseConfig
	{
		/// <summary>
		/// Enum columns are parsed by member name, so a cell reads Blue or Red.
		/// </summary>
		public enum ETest
		{
			Blue = 0,
			Red,
		}
		/// <summary>
		/// Sample row type: each public property is filled from the column whose title equals the
		/// property name.
		/// </summary>
		public int Age{ get; set;}
		public string Name{ get; set; }
		public float Weight{ get; set; }
		public bool IsEmpty{ get; set;}
		public ETest Camp{ get; set; }
	}

/// <summary>
/// Config class is used to store and parse the table resource data.
/// </summary>
public abstract class BaseConfig {
    /// <summary>
    /// Every row type inherits this, so each table needs an ID column; its value becomes the key in
    /// CSVConfig's lookup dictionary.
    /// </summary>
    public int ID
    {
        get;
        set;
    }
}

public class ConfigManager : Singleton<ConfigManager>
{
    public enum ELoadState
    {
        None = 0,
        Loading,
        Loaded
    }

    //the dictionary of the csv file name and data type.
    public static Dictionary<string, System.Type> ms_CsvFileClassDic = new Dictionary<string, System.Type>();
    public static string ms_CsvExtention = ".csv";
    public static string ms_TxtExtention = ".txt";

    //the dictionary of CSVConfig.
    private Dictionary<string, CSVConfig> m_CsvConfigDic = new Dictionary<string, CSVConfig>();

    public static string StrTrue 
    { 
        get 
        { 
            return "TRUE"; 
        }
    }

    public static string StrOne
    {
        get
        {
            return "1";
        }
    }
    public static string sm_ConfigRoot
    {
        get
        {
            return "Config/";
        }
    }

    /// <summary>
    /// Drops only the loaded tables. Registrations in the static ms_CsvFileClassDic survive, so a
    /// later LoadAllConfig reloads the same set.
    /// </summary>
    public override void Clear()
    {
        if (m_CsvConfigDic != null)
        {
            m_CsvConfigDic.Clear();
        }
    }

    /// <summary>
    /// Register csv file. 
	/// CsvFile.csv,define ID,Age,Name,
    /// <paramref name="name"/>"Config/CsvFile",<paramref name="dataType"/>"typeof(TestCsvConfig)"
    /// </summary>
    public void AddCsvFile(string name, System.Type dataType)
    {
        if (ms_CsvFileClassDic.ContainsKey(name))
        {
			Debug.Log(string.Format("ConfigManager has contain csv file named {0}",name));
        }
        // A repeated name is logged and then overwritten, so the last registered type wins.
        ms_CsvFileClassDic[name] = dataType;
    }

    public void LoadAllConfig()
    {
        CSVConfig config;
        foreach (string csvName in ms_CsvFileClassDic.Keys)
        {
            try
            {
                // The constructor starts an asynchronous load and returns in the Loading state.
                // The table is keyed by its name, so reloading replaces the old entry.
                config = new CSVConfig(csvName, ms_CsvFileClassDic[csvName]);
                m_CsvConfigDic[config.ConfigName] = config;
            }
            catch (Exception e)
            {
                // A failing table is logged and skipped so the remaining tables still start
                // loading.
                Debug.LogError(e);
            }
        }
    }

    /// <summary>
    /// Returns true when no table is registered. A table whose asset was missing still counts as
    /// Loaded.
    /// </summary>
    public bool IsAllLoaded()
    {
        foreach (CSVConfig config in m_CsvConfigDic.Values)
        {
            if (config.LoadState != ELoadState.Loaded)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scans linearly for the first table whose row type equals T exactly, so a subclass of T does
    /// not match. Returns null when no table matches.
    /// </summary>
    public CSVConfig GetCsvConfig<T>()
    {
        foreach (CSVConfig config in m_CsvConfigDic.Values)
        {
            if (config.RunType == typeof(T))
            {
                return config;
            }
        }

        return null;
    }

    public T GetCsvConfig<T>(int id) where T:BaseConfig
    {
        System.Type t = typeof(T);
        foreach (CSVConfig config in m_CsvConfigDic.Values)
        {
            if (config.RunType == t)
            {
                // Returns null without a warning when the table exists but has no such ID; the
                // warning below is logged only for a missing table.
                return config.GetConfigById(id) as T;
            }
        }
        Debug.LogWarning(string.Format("GetCsvConfig<{0}>({1}) faild", t.ToString(), id));
        return default(T);
    }
}

public class CsvHelper
{
    public static CsvTable Read(string filePath)
    {
        List<string> lines = new List<string>();

        // FileShare.ReadWrite lets the file be read while another handle has it open for writing.
        using (FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
        {
            StreamReader sr = new StreamReader(fs);
            while (sr.Peek() > 0)
            {
                string line = sr.ReadLine();
                lines.Add(line);
            }
        }

        if (lines.Count > 0)
        {
            return new CsvTable(lines.ToArray());
        }

        // An empty file gives null rather than an empty table.
        return null;
    }

    public static CsvTable ReadContext(string context)
    {
        // Only '\n' is split on; CsvTable later trims the trailing '\r' left by Windows line
        // endings. An empty string yields one empty line, so the table gets a single empty title
        // and no rows.
        string[] lines = context.Split('\n');
        if (lines != null && lines.Length > 0)
        {
            return new CsvTable(lines);
        }

        return null;
    }
}

public class CsvTable
{
    public class CsvRow
    {
        private string[] m_Cells;
        private Dictionary<string, string> m_Context;

        /// <summary>
        /// Titles beyond the row's cell count get no entry, so those columns read as an empty
        /// string. A title repeated in the header makes Dictionary.Add throw.
        /// </summary>
        public CsvRow(string[] titles, string[] cells)
        {
            m_Cells = cells;
            m_Context = new Dictionary<string, string>();

            for (int i = 0; i < titles.Length; ++i)
            {
                if (i < cells.Length)
                {
                    m_Context.Add(titles[i], cells[i]);
                }
            }
        }
        // 下标索引器
        public string this[int index]
        {
            get
            {
                // Indexes the raw split cells, so it can reach past the title count when a row has
                // extra commas.
                return m_Cells[index];
            }
        }
        // 定义索引器
        public string this[string name]
        {
            get
            {
                if (m_Context.ContainsKey(name))
                {
                    return m_Context[name];
                }

                return "";
            }
        }

        public string[] Cells
        {
            get { return m_Cells; }
        }
    }
    //define the row of the file to get the title and define its function.
    public static int ms_StartLine = 3;

    private string[] m_Titles;
    private CsvRow[] m_Rows;

    /// <summary>
    /// The first text line holds the column titles. The second and third are skipped, and data
    /// starts at index ms_StartLine (3), so text with four lines yields at most one row. Blank
    /// lines are dropped, and cells are split on every comma with no quoting, so a value cannot
    /// itself contain a comma.
    /// </summary>
    public CsvTable(string[] lines)
    {
        if (lines == null || lines.Length == 0)
        {
            throw new System.Exception("Data is null");
        }

        string tempStr = lines[0].Trim('\r');
        m_Titles = tempStr.Split(',');

        List<CsvRow> rowArr = new List<CsvRow>();

        // 直接加载数据
        if (lines.Length > ms_StartLine)
        {
            for (int i = ms_StartLine; i < lines.Length; ++i)
            {
                string tempRow = lines[i].Trim('\r');
                if (string.IsNullOrEmpty(tempRow)) continue;
                //解析一行单元格
                string[] cells = tempRow.Split(',');

                if (cells != null && cells.Length != 0)
                {
                    rowArr.Add(new CsvRow(m_Titles, cells));
                }
            }
        }

        m_Rows = rowArr.ToArray();
    }

    public string[] Titles
    {
        get { return m_Titles; }
    }

    public CsvRow[] Rows
    {
        get { return m_Rows; }
    }
}

/// <summary>
/// CSV Config class.
/// </summary>
public class CSVConfig
{
    private string m_ConfigName;

    //store the BaseConfig data.
    private BaseConfig[] m_ConfigArray;

    //the dictionary of data that is to add to manager.
    private Dictionary<int, BaseConfig> m_ConfigDic = new Dictionary<int, BaseConfig>();
    private System.Type m_Type;
    private ConfigManager.ELoadState m_LoadState;

    public string ConfigName
    {
        get { return m_ConfigName; }
    }

    // the data of the tow-dimension array.
    public BaseConfig[] ConfigArray
    {
        get { return m_ConfigArray; }
    }

    public System.Type RunType
    {
        get { return m_Type; }
    }

    public ConfigManager.ELoadState LoadState
    {
        get { return m_LoadState; }
        set { m_LoadState = value; }
    }

    /// <summary>
    /// Asynchronous path: the table stays Loading until AssetSpawnManager delivers the text asset
    /// to LoadCallback, which parses it.
    /// </summary>
    public CSVConfig(string name, System.Type dataType)
    {
        m_ConfigName = name;
        m_Type = dataType;

        LoadState = ConfigManager.ELoadState.Loading;
        SingletonMonoBehaviour<AssetSpawnManager>.Instance.SpawnAsset(ResHandle.CreateResHandle(m_ConfigName, EResType.CSVConfig, 0),LoadCallback);
    }

    /// <summary>
    /// Synchronous path for text already in memory. The state is set to Loaded before parsing, so a
    /// parse failure still leaves the table Loaded.
    /// </summary>
    public CSVConfig(string name, string text, System.Type dataType)
    {
        m_ConfigName = name;
        m_Type = dataType;
        LoadState = ConfigManager.ELoadState.Loaded;
        ReadData(text);
    }

    public CSVConfig(TextAsset asset, System.Type dataType)
    {
        m_ConfigName = asset != null ? asset.name : string.Empty;
        m_Type = dataType;
        LoadState = ConfigManager.ELoadState.Loaded;

        if (asset != null)
        {
            ReadData(asset.text);
        }
        else
        {
            Debug.LogWarning("CSVConfig::CSVConfig TextAsset is null");
        }
    }

    /// <summary>
    /// Builds one m_Type instance per data row and sets each public property from the cell under
    /// the same title; a missing or empty cell leaves the property at its default. An error in any
    /// cell is rethrown with its row and property, then logged by the outer catch, which stops the
    /// whole table. Rows already parsed stay in m_ConfigDic, but m_ConfigArray is not reassigned.
    /// </summary>
    void ReadData(string text)
    {
        try
        {
            if (m_Type == null)
            {
                Debug.LogError("CsvConfig::LoadCallback m_Type == null");
                throw new System.Exception(string.Format("The name of config file is unlegal!"));
            }

            CsvTable table = CsvHelper.ReadContext(text);
            List<BaseConfig> configList = new List<BaseConfig>();

            for (int row = 0; row < table.Rows.Length; ++row)
            {
                CsvTable.CsvRow rowData = table.Rows[row];

                BaseConfig config = System.Activator.CreateInstance(m_Type) as BaseConfig;

                // Properties are looked up on the created object's type, which includes the
                // inherited ID, so the ID column is parsed like any int column.
                PropertyInfo[] propertyInfos = config.GetType().GetProperties();
                for (int i = 0; i < propertyInfos.Length; ++i)
                {
                    PropertyInfo propertyInfo = propertyInfos[i];
                    string value = rowData[propertyInfo.Name];

                    if (!string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            if (propertyInfo.PropertyType == typeof(int))
                            {
                                propertyInfo.SetValue(config, int.Parse(value), null);
                            }
                            else if (propertyInfo.PropertyType == typeof(long))
                            {
                                propertyInfo.SetValue(config, long.Parse(value), null);
                            }
                            else if (propertyInfo.PropertyType == typeof(float))
                            {
                                // Invariant culture makes '.' the decimal point regardless of
                                // device locale, so "1.5" parses as 1.5 everywhere.
                                propertyInfo.SetValue(config, float.Parse(value, CultureInfo.InvariantCulture), null);
                            }
                            else if (propertyInfo.PropertyType == typeof(double))
                            {
                                propertyInfo.SetValue(config, double.Parse(value, CultureInfo.InvariantCulture), null);
                            }
                            else if (propertyInfo.PropertyType == typeof(string))
                            {
                                propertyInfo.SetValue(config, value, null);
                            }
                            else if (propertyInfo.PropertyType == typeof(bool))
                            {
                                bool b = false;
                                // True only for "TRUE" in any letter case or for exactly "1"; any
                                // other non-empty text, such as "yes" or "0", gives false.
                                if (string.Compare(value, ConfigManager.StrTrue, true) == 0 || string.Compare(value, ConfigManager.StrOne) == 0)
                                {
                                    b = true;
                                }
                                propertyInfo.SetValue(config, b, null);
                            }
                            else if (propertyInfo.PropertyType.IsEnum)    //枚举
                            {
                                // Matches member names case-sensitively; an unknown name throws
                                // and aborts the table.
                                propertyInfo.SetValue(config, System.Enum.Parse(propertyInfo.PropertyType, value), null);
                            }
                            else if (propertyInfo.PropertyType.IsArray)
                            {
                                System.Type elementType = propertyInfo.PropertyType.GetElementType();
                                // Elements are separated by ';', so "1;2;3" for an int[] becomes
                                // {1, 2, 3}. A trailing ';' leaves an empty element that int.Parse
                                // rejects.
                                string[] valueArray = value.Split(new char[] { ';' });
                                Array instance = System.Array.CreateInstance(elementType, valueArray.Length);
                                for (int j = 0; j < valueArray.Length; ++j)
                                {
                                    if (elementType == typeof(int))
                                    {
                                        instance.SetValue(int.Parse(valueArray[j]), j);
                                    }
                                    else if (elementType == typeof(float))
                                    {
                                        instance.SetValue(float.Parse(valueArray[j], CultureInfo.InvariantCulture), j);
                                    }
                                    else if (elementType == typeof(string))
                                    {
                                        instance.SetValue(valueArray[j], j);
                                    }
                                    else
                                    {
                                        throw new System.Exception(string.Format("Array:The type is not surported! type ={0}", elementType));
                                    }
                                }
                                propertyInfo.SetValue(config, instance, null);
                            }
                            else
                            {
                                throw new System.Exception(string.Format("The type is not surported! type ={0}", propertyInfo.PropertyType));
                            }
                        }
                        catch (System.Exception e)
                        {
                            // Row counts data rows only, after the skipped header lines and blank
                            // lines. Cell is the property index, not the column index.
                            throw new System.Exception(string.Format("%        <CONFIG ERROR>         % Row:{1},Cell:{2},CellName:{3},Value:{4}\n{0}", e, row, i, propertyInfo.Name, value));
                        }
                    }
                }

                configList.Add(config);
                // A duplicate ID stays in the array, but only its first occurrence is reachable by
                // ID.
                if (m_ConfigDic.ContainsKey(config.ID))
                {
                    Debug.LogError(string.Format("There is same Key {0} in table {1} ", config.ID, m_ConfigName));
                }
                else
                {
                    m_ConfigDic.Add(config.ID, config);
                }
            }
            m_ConfigArray = configList.ToArray();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void LoadCallback(ResHandle handle, UnityEngine.Object obj)
    {
        TextAsset text = obj as TextAsset;
        if (text != null)
        {
            ReadData(text.text);
            // ReadData catches and logs its own errors, so the state becomes Loaded even when
            // parsing failed.
            LoadState = ConfigManager.ELoadState.Loaded;    // update load state
        }
        else
        {
            Debug.LogWarning("CSVConfig::LoadCallback TextAsset is null");
            // A missing asset still ends in Loaded, so IsAllLoaded does not wait on it forever.
            LoadState = ConfigManager.ELoadState.Loaded;
        }
        // The parsed values live in the config objects, so the text asset is handed back right
        // after parsing.
        SingletonMonoBehaviour<AssetSpawnManager>.Instance.UnspawnAsset(obj);
    }

    /// <summary>
    /// Get config data by id.
    /// </summary>
    /// <param name="configId">
    /// config id
    /// </param>
    /// <returns></returns>
    public BaseConfig GetConfigById(int configId)
    {
        // Returns null for an unknown ID.
        if (m_ConfigDic.ContainsKey(configId))
        {
            return m_ConfigDic[configId];
        }

        return null;
    }

    /// <summary>
    /// Get config data by property.
    /// </summary>
    /// <param name="propertyName">
    /// property name
    /// </param>
    /// <param name="targetValue">
    /// property value
    /// </param>
    /// <returns></returns>
    public BaseConfig[] GetConfigByProperty(string propertyName, object targetValue)
    {
        List<BaseConfig> tempList = new List<BaseConfig>();
        try
        {
            for (int i = 0; i < m_ConfigArray.Length; ++i)
            {
                BaseConfig conf = m_ConfigArray[i];
                PropertyInfo propertyInfo = conf.GetType().GetProperty(propertyName);
                // object.Equals compares boxed values by type and value, so targetValue must have
                // the property's exact type: an int 5 does not equal a long 5.
                if (propertyInfo != null && object.Equals(propertyInfo.GetValue(conf, null), targetValue))
                {
                    tempList.Add(conf);
                }
            }
        }
        catch (Exception e)
        {
            // If the table never finished parsing, m_ConfigArray is null; the resulting exception
            // is logged and an empty array is returned.
            Debug.LogException(e);
        }
        return tempList.ToArray();
    }
}
}
