/*
 * Keeps one save file, SaveData.xml, under Application.persistentDataPath, seeding it on first run
 * from the bundled copy in streaming assets and then reading or patching it with XmlDocument.
 * StartLoad must run first: ReadConfigTxt makes sure the file exists, then LoadXML parses it into
 * the cached settings flags and the saved-game lists, leaving the file as it is. Callers take the
 * saved game once through the out-parameter LoadXML, clear it from the file with RestoreXml,
 * write it back through SaveXml, and change single settings through the SaveSetting methods,
 * which update both the file and the cached flag. The class also holds per-colour tower tables
 * and a per-enemy base gold table that GetEnemyValueData scales by wave.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Game.Client.Base;

/// <summary>
/// Xml的操作
/// </summary>
public static class XmlOperation
{
    #region 路径

    /// <summary>
    /// 写入目录
    /// </summary>
    private static string dataOutXmlPath = Application.persistentDataPath + Path.AltDirectorySeparatorChar;
    /// <summary>
    /// 读取目录
    /// </summary>
    private static string streamXmlPath = Application.streamingAssetsPath + Path.AltDirectorySeparatorChar;

    #endregion

    #region 字段属性

    //读取超时
    private static float inveral = 3;

    #endregion

    #region 全局Xml参数

    /// <summary>
    /// 是否第一次进游戏
    /// </summary>
    private static bool firstGame = false;
    /// <summary>
    /// 是否关闭广告
    /// </summary>
    private static bool unAdvert = false;
    /// <summary>
    /// 是否关闭音效
    /// </summary>
    private static bool unMusic = false;
    /// <summary>
    /// 是否无声
    /// </summary>
    private static bool unVoise = false;
    /// <summary>
    /// 是否震动
    /// </summary>
    private static bool unShake = false;
    /// <summary>
    /// 关卡-Enemy数据
    /// </summary>
    private static List<XmlEnemyData> enemyDataList;
    /// <summary>
    /// 关卡-Tower数据
    /// </summary>
    private static List<XmlTowerData> towerDataList;
    /// <summary>
    /// 关卡-能生成的敌人类型
    /// </summary>
    private static List<EnemyType> createEnemyDataList;
    /// <summary>
    /// 基本信息
    /// </summary>
    private static XmlInfomation infomation = new XmlInfomation();
    /// <summary>
    /// 红色炮塔数据
    /// </summary>
    public static List<TowerData> RedTowerDataList = new List<TowerData>();
    /// <summary>
    /// 黄色炮塔数据
    /// </summary>
    public static List<TowerData> YellowTowerDataList = new List<TowerData>();
    /// <summary>
    /// 绿色炮塔数据
    /// </summary>
    public static List<TowerData> GreenTowerDataList = new List<TowerData>();
    /// <summary>
    /// 蓝色炮塔数据
    /// </summary>
    public static List<TowerData> BlueTowerDataList = new List<TowerData>();
    /// <summary>
    /// 敌人零级金币数据
    /// </summary>
    public static List<int> EnemyL0ValueDataList = new List<int>()
    {
        110,70,90,500,70
    };

    #endregion

    #region Xml加载开始

    /// <summary>
    /// Xml加载开始
    /// </summary>
    public static void StartLoad()
    {
        // ReadConfigTxt must run before LoadXML, because LoadXML opens the persistent copy of
        // SaveData.xml and expects it to exist already.
        ReadConfigTxt();
        LoadXML();
    } 
    /// <summary>
    /// 读取文本
    /// </summary>
    private static void ReadConfigTxt()
    {
        // Both paths name the same file: the out path is the writable copy in persistent data, and
        // the in path is the bundled default in streaming assets.
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        string xmlInFilePath = streamXmlPath + "SaveData.xml";
        // The default is copied only when no persistent copy exists, so an existing save, with its
        // settings and game state, is never overwritten here.
        if (File.Exists(xmlOutFilePath) == false)
        {
            // On Android the streaming-assets path points inside the application package, where
            // File APIs cannot read, so the bytes are fetched through WWW instead.
            if (Application.platform == RuntimePlatform.Android)
            {
                WWW www = new WWW(xmlInFilePath);
                float waitTime = Time.realtimeSinceStartup;
                // This loop blocks the calling thread, polling isDone until the request finishes
                // or more than inveral (3) seconds of real time have passed since it began.
                while (!www.isDone)
                {
                    if (Time.realtimeSinceStartup - waitTime > inveral)
                    {
                        Debuger.LogWarning("下载本地数据失败");
                        // On timeout it returns without creating the persistent file.
                        return;
                    }
                }
                File.WriteAllBytes(xmlOutFilePath, www.bytes);
                Debuger.Log("读取本地文本完成");
                if (www.error != null)
                {
                    Debuger.Log("www.error=" + www.error.ToString());
                }
            }
            else
            {
                // On other platforms the bundled file can be read directly; the overwrite flag has
                // no effect here because the target was just found missing.
                File.Copy(xmlInFilePath, xmlOutFilePath, true);
            }
        }

    }
    /// <summary>
    /// 加载Xml
    /// </summary>
    private static void LoadXML()
    {
        // Every list and the info struct are recreated, so a reload replaces earlier data instead
        // of appending to it, and non-null lists afterwards mark that the saved game has been
        // read.
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        enemyDataList = new List<XmlEnemyData>();
        towerDataList = new List<XmlTowerData>();
        infomation = new XmlInfomation();
        createEnemyDataList = new List<EnemyType>();
        XmlDocument XMLDoc=new XmlDocument();
        // A null XmlResolver stops XmlDocument from resolving any external DTDs or entities the
        // file refers to; every Load in this class uses the same setting.
        XMLDoc.XmlResolver = null;
        XMLDoc.Load(xmlOutFilePath);
        // A Root element is required, and each of its direct children is cast to XmlElement, so a
        // comment or text node directly under Root throws InvalidCastException.
        XmlNodeList nodeList=XMLDoc.SelectSingleNode("Root").ChildNodes;
        XmlElement nodeElement = null;
        for (int i = 0; i < nodeList.Count; i++)
        {
            nodeElement = (XmlElement)nodeList[i];
            switch (nodeElement.Name)
            {
                case "FirstGame":
                    {
                        // Line breaks are stripped so that a value written on its own line still
                        // parses; Convert.ToBoolean accepts True or False in any letter case,
                        // which matches what bool.ToString writes in the SaveSetting methods.
                        string str = nodeElement.FirstChild.Value.Replace("\r\n", string.Empty);
                        //取值情况
                        firstGame = Convert.ToBoolean(str);
                        break;
                    }
                case "UnAdvert":
                    {
                        string str = nodeElement.FirstChild.Value.Replace("\r\n", string.Empty);
                        //取值情况
                        unAdvert = Convert.ToBoolean(str);
                        break;
                    }
                case "UnMusic":
                    {
                        string str = nodeElement.FirstChild.Value.Replace("\r\n", string.Empty);
                        //取值情况
                        unMusic = Convert.ToBoolean(str);
                        break;
                    }
                case "UnVoise":
                    {
                        string str = nodeElement.FirstChild.Value.Replace("\r\n", string.Empty);
                        //取值情况
                        unVoise = Convert.ToBoolean(str);
                        break;
                    }
                case "UnShake":
                    {
                        string str = nodeElement.FirstChild.Value.Replace("\r\n", string.Empty);
                        //取值情况
                        unShake = Convert.ToBoolean(str);
                        break;
                    }
                case "Infomation":
                    {
                        // Information holds the wave, score, countdown, health and two tower
                        // strings of a game in progress; children with other names are skipped.
                        XmlNodeList listNode = nodeElement.ChildNodes;
                        for (int j = 0; j < listNode.Count; j++)
                        {
                            XmlElement element = (XmlElement)listNode[j];
                            switch (element.Name)
                            {
                                case "Wave":
                                    infomation.wave = int.Parse(element.FirstChild.Value);
                                    break;
                                case "WaveScore":
                                    infomation.waveScore = int.Parse(element.FirstChild.Value);
                                    break;
                                case "WaveCountDown":
                                    infomation.waveCountDown = float.Parse(element.FirstChild.Value);
                                    break;
                                case "Health":
                                    infomation.health = int.Parse(element.FirstChild.Value);
                                    break;
                                case "StoreTower":
                                    infomation.storeTower = element.FirstChild.Value;
                                    break;
                                case "SelectionTower":
                                    infomation.selectionTower = element.FirstChild.Value;
                                    break;
                            }
                        }
                        break;
                    }
                case "Tower":
                    {
                        XmlNodeList listNode = nodeElement.ChildNodes;
                        for (int j = 0; j < listNode.Count; j++)
                        {
                            // Each child carries Name, Pos and Buff attributes; when one is
                            // missing, GetNamedItem returns null and the .Value access throws.
                            string name = listNode[j].Attributes.GetNamedItem("Name").Value;
                            int pos = int.Parse(listNode[j].Attributes.GetNamedItem("Pos").Value);
                            float buff = float.Parse(listNode[j].Attributes.GetNamedItem("Buff").Value);
                            XmlTowerData data = new XmlTowerData(name, pos, buff);
                            towerDataList.Add(data);
                        }
                        break;
                    }
                case "Enemy":
                    {
                        XmlNodeList listNode = nodeElement.ChildNodes;
                        for (int j = 0; j < listNode.Count; j++)
                        {
                            string name = listNode[j].Attributes.GetNamedItem("Name").Value;
                            float vecX = float.Parse(listNode[j].Attributes.GetNamedItem("VecX").Value);
                            float vecY = float.Parse(listNode[j].Attributes.GetNamedItem("VecY").Value);
                            // Enemy Buff is parsed as an int, unlike the float tower Buff, so a
                            // fractional value here makes int.Parse throw.
                            int health = int.Parse(listNode[j].Attributes.GetNamedItem("Health").Value);
                            int buff = int.Parse(listNode[j].Attributes.GetNamedItem("Buff").Value);
                            XmlEnemyData data = new XmlEnemyData(name, vecX, vecY, health, buff);
                            enemyDataList.Add(data);
                        }
                        break;
                    }
                case "CreateEnemy":
                    {
                        XmlNodeList listNode = nodeElement.ChildNodes;
                        for (int j = 0; j < listNode.Count; j++)
                        {
                            // Enum.Parse matches the Name attribute case-sensitively against
                            // EnemyType member names and throws on any name that is not a member.
                            EnemyType type = (EnemyType)Enum.Parse(typeof(EnemyType), listNode[j].Attributes.GetNamedItem("Name").Value);
                            createEnemyDataList.Add(type);
                        }
                        break;
                    }
            }
        }
    }
    #endregion

    #region 对外接口
    /// <summary>
    /// 是否第一次进游戏
    /// </summary>
    /// <returns></returns>
    public static bool IsFirstGame()
    {
        // Returns the cached flag, which stays false until LoadXML or SaveSettingFirstGame sets
        // it.
        return firstGame;
    }
    /// <summary>
    /// 是否关闭广告
    /// </summary>
    /// <returns></returns>
    public static bool IsUnAvert()
    {
        return unAdvert;
    }
    /// <summary>
    /// 是否无声
    /// </summary>
    /// <returns></returns>
    public static bool IsUnVoise()
    {
        return unVoise;
    }
    /// <summary>
    /// 是否音乐
    /// </summary>
    /// <returns></returns>
    public static bool IsUnMusic()
    {
        return unMusic;
    }
    /// <summary>
    /// 是否震动
    /// </summary>
    /// <returns></returns>
    public static bool IsUnShake()
    {
        return unShake;
    }
    /// <summary>
    /// 取得Xml
    /// </summary>
    /// <returns></returns>
    public static void LoadXML(out XmlInfomation outInformation,out List<XmlTowerData> outTowerData, out List<XmlEnemyData> outEnemyData, out List<EnemyType> outCreateData)
    {
        // The three lists are null both before the first load and after an earlier call handed
        // them out, so either case rereads the file; after RestoreXml with no SaveXml in between
        // a second call therefore gets 0 and Null values and empty lists.
        if (enemyDataList == null || towerDataList == null || createEnemyDataList == null)
        {
            StartLoad();
        }
        // XmlInfomation is a struct, so the caller receives a copy, while the lists are passed by
        // reference.
        outInformation = infomation;
        outEnemyData = enemyDataList;
        outTowerData = towerDataList;
        outCreateData = createEnemyDataList;
        //读取一次就销毁，节约内存
        enemyDataList = null;
        towerDataList = null;
        createEnemyDataList = null;
    }
    /// <summary>
    /// 保存当前数据
    /// </summary>
    /// <returns></returns>
    public static void SaveXml(XmlInfomation infomation,List<XmlTowerData> towerData,  List<XmlEnemyData> enemyData, List<EnemyType> createEnemy = null)
    {
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        // Nothing is written when the persistent file is missing, so StartLoad must already have
        // created it.
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            XmlElement nodeElement = null;
            for (int i = 0; i < nodeList.Count; i++)
            {
                nodeElement = (XmlElement)nodeList[i];
                switch (nodeElement.Name)
                {
                    case "Infomation":
                        {
                            XmlNodeList listNode = nodeElement.ChildNodes;
                            for (int j = 0; j < listNode.Count; j++)
                            {
                                XmlElement element = (XmlElement)listNode[j];
                                switch (element.Name)
                                {
                                    case "Wave":
                                        // Values are written with ToString under the current
                                        // culture, the same culture int.Parse and float.Parse use
                                        // when LoadXML reads them back.
                                        element.FirstChild.Value = infomation.wave.ToString();
                                        break;
                                    case "WaveScore":
                                        element.FirstChild.Value = infomation.waveScore.ToString();
                                        break;
                                    case "WaveCountDown":
                                        element.FirstChild.Value = infomation.waveCountDown.ToString();
                                        break;
                                    case "Health":
                                        element.FirstChild.Value = infomation.health.ToString();
                                        break;
                                    case "StoreTower":
                                        element.FirstChild.Value = infomation.storeTower;
                                        break;
                                    case "SelectionTower":
                                        element.FirstChild.Value = infomation.selectionTower;
                                        break;
                                }
                            }
                            break;
                        }
                    case "Tower":
                        {
                            // The old children are removed first, so the file holds only the
                            // towers of this save; names follow position, such as Tower0 and
                            // Tower1, but LoadXML reads only the attributes.
                            nodeElement.RemoveAll();
                            for (int j = 0; j < towerData.Count; j++)
                            {
                                XmlElement element = XMLDoc.CreateElement("Tower" + j);
                                XmlAttribute attri1=XMLDoc.CreateAttribute("Name");
                                attri1.Value = towerData[j].name;
                                XmlAttribute attri2 = XMLDoc.CreateAttribute("Pos");
                                attri2.Value = towerData[j].pos.ToString();
                                XmlAttribute attri3 = XMLDoc.CreateAttribute("Buff");
                                attri3.Value = towerData[j].buff.ToString();
                                element.Attributes.Append(attri1);
                                element.Attributes.Append(attri2);
                                element.Attributes.Append(attri3);
                                nodeElement.AppendChild(element);
                            }
                            break;
                        }
                    case "Enemy":
                        {
                            // Enemy is replaced the same way; the five attributes carry the
                            // names LoadXML looks up.
                            nodeElement.RemoveAll();
                            for (int j = 0; j < enemyData.Count; j++)
                            {
                                XmlElement element = XMLDoc.CreateElement("Enemy" + j);
                                XmlAttribute attri1 = XMLDoc.CreateAttribute("Name");
                                attri1.Value = enemyData[j].name;
                                XmlAttribute attri2 = XMLDoc.CreateAttribute("VecX");
                                attri2.Value = enemyData[j].vecX.ToString();
                                XmlAttribute attri3 = XMLDoc.CreateAttribute("VecY");
                                attri3.Value = enemyData[j].vecY.ToString();
                                XmlAttribute attri4 = XMLDoc.CreateAttribute("Health");
                                attri4.Value = enemyData[j].health.ToString();
                                XmlAttribute attri5 = XMLDoc.CreateAttribute("Buff");
                                attri5.Value = enemyData[j].buff.ToString();
                                element.Attributes.Append(attri1);
                                element.Attributes.Append(attri2);
                                element.Attributes.Append(attri3);
                                element.Attributes.Append(attri4);
                                element.Attributes.Append(attri5);
                                nodeElement.AppendChild(element);
                            }
                            break;
                        }
                    case "CreateEnemy":
                        {
                            // A null createEnemy leaves CreateEnemy exactly as it is; enum values
                            // are stored by member name so Enum.Parse can read them back.
                            if (createEnemy != null)
                            {
                                nodeElement.RemoveAll();
                                for (int j = 0; j < createEnemy.Count; j++)
                                {
                                    XmlElement element = XMLDoc.CreateElement("CreateEnemy" + j);
                                    XmlAttribute attri1 = XMLDoc.CreateAttribute("Name");
                                    attri1.Value = createEnemy[j].ToString();
                                    element.Attributes.Append(attri1);
                                    nodeElement.AppendChild(element);
                                }
                            }
                            break;
                        }
                }
            }
            XMLDoc.Save(xmlOutFilePath);
        }
    }
    /// <summary>
    /// 保存设置
    /// </summary>
    /// <param name="setUnShake">是否关闭震动</param>
    public static void SaveSettingUnShake(bool setUnShake=false)
    {
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        // When the file is missing, neither the document nor the cached flag changes.
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            // UnShake is located by position and must be the fifth child of Root, at index 4; the
            // name check guards only the write into the document.
            XmlElement nodeElement = (XmlElement)nodeList[4];
            if (nodeElement.Name == "UnShake")
            {
                nodeElement.FirstChild.Value = setUnShake.ToString();
            }
            // The cached flag is updated even when the name check fails, as long as the file
            // exists.
            unShake = setUnShake;
            XMLDoc.Save(xmlOutFilePath);
        }
    }
    /// <summary>
    /// 保存设置
    /// </summary>
    /// <param name="setFirstGame">是否第一次进游戏</param>
    public static void SaveSettingFirstGame(bool setFirstGame = true)
    {
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            // FirstGame must be the first child of Root; because the parameter defaults to true, a
            // call without arguments sets the flag to true.
            XmlElement nodeElement = (XmlElement)nodeList[0];
            if (nodeElement.Name == "FirstGame")
            {
                nodeElement.FirstChild.Value = setFirstGame.ToString();
            }
            firstGame = setFirstGame;
            XMLDoc.Save(xmlOutFilePath);
        }
    }
    /// <summary>
    /// 保存设置
    /// </summary>
    /// <param name="setUnAdvert">是否关闭广告</param>
    public static void SaveSettingUnAdvert(bool setUnAdvert = false)
    {
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            // UnAdvert is taken from index 1, with the same position-then-name check, flag update
            // and save as SaveSettingUnShake.
            XmlElement nodeElement = (XmlElement)nodeList[1];
            if (nodeElement.Name == "UnAdvert")
            {
                nodeElement.FirstChild.Value = setUnAdvert.ToString();
            }
            unAdvert = setUnAdvert;
            XMLDoc.Save(xmlOutFilePath);
        }
    }
    /// <summary>
    /// 保存设置
    /// </summary>
    /// <param name="setUnMusic">是否关闭音乐</param>
    public static void SaveSettingUnMusic(bool setUnMusic = false)
    {
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            // UnMusic is taken from index 2.
            XmlElement nodeElement = (XmlElement)nodeList[2];
            if (nodeElement.Name == "UnMusic")
            {
                nodeElement.FirstChild.Value = setUnMusic.ToString();
            }
            unMusic = setUnMusic;
            XMLDoc.Save(xmlOutFilePath);
        }
    }
    /// <summary>
    /// 保存设置
    /// </summary>
    /// <param name="setUnVosie">是否无声</param>
    public static void SaveSettingUnVoise(bool setUnVosie = false)
    {
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            // UnVoise is taken from index 3, which completes the fixed order FirstGame, UnAdvert,
            // UnMusic, UnVoise, UnShake that these setters rely on.
            XmlElement nodeElement = (XmlElement)nodeList[3];
            if (nodeElement.Name == "UnVoise")
            {
                nodeElement.FirstChild.Value = setUnVosie.ToString();
            }
            unVoise = setUnVosie;
            XMLDoc.Save(xmlOutFilePath);
        }
    }
    /// <summary>
    /// 获取Tower数据
    /// </summary>
    /// <param name="type"></param>
    /// <param name="rank"></param>
    /// <returns></returns>
    public static TowerData GetTowerData(TowerType type, int rank)
    {
        // rank indexes the colour's list directly; LoadTowerData fills six entries per colour, so
        // valid ranks from that source are 0 to 5, and any rank outside the list throws
        // ArgumentOutOfRangeException.
        switch (type)
        {
            case TowerType.Red:
                return RedTowerDataList[rank];
            case TowerType.Yellow:
                return YellowTowerDataList[rank];
            case TowerType.Green:
                return GreenTowerDataList[rank];
            case TowerType.Blue:
                return BlueTowerDataList[rank];
        }
        // Reached for any TowerType value other than the four colours, so callers can receive
        // null.
        return null;
    }
    /// <summary>
    /// 获取敌人金币数据
    /// </summary>
    /// <param name="type"></param>
    /// <param name="wave"></param>
    public static int GetEnemyValueData(EnemyType type,int wave)
    {
        // The enemy type's integer value indexes EnemyL0ValueDataList, which holds five entries,
        // so any value outside 0 to 4 throws.
        int index = (int)type;
        //计算优惠
        float discount = ((wave-1 > 200 ? 20 : ((wave-1) / 10)) - 1) * 0.25F;
        // The discount above uses integer division: wave 1 gives ((0/10)-1)*0.25 = -0.25, raised
        // here to 0; wave 25 gives (2-1)*0.25 = 0.25; wave 150 gives (14-1)*0.25 = 3.25; once
        // wave-1 exceeds 200 the step is capped at 20, giving 4.75.
        if (discount < 0) discount = 0;
        //计算溢价
        float beyond = 0;
        // The extra term applies only to waves 101 through 200 and is one hundredth of the wave
        // number, for example 1.5 at wave 150; from wave 201 on it is 0.
        if (wave > 100 && wave <= 200)
        {
            beyond = wave * 0.01F;
        }
        // The int cast truncates the result: with base 110 at index 0, wave 25 gives 110*1.25 =
        // 137.5, stored as 137, and wave 150 gives 110*(1+3.25+1.5) = 632.5, stored as 632.
        int value = (int)(EnemyL0ValueDataList[index] * (1 + discount + beyond));
        return value;
    }
    /// <summary>
    /// 重置Xml
    /// </summary>
    public static void RestoreXml()
    {
        // Clears only the game-in-progress parts of the save and leaves the five settings elements
        // alone; nothing happens when the file is missing.
        string xmlOutFilePath = dataOutXmlPath + "SaveData.xml";
        if (File.Exists(xmlOutFilePath))
        {
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.XmlResolver = null;
            XMLDoc.Load(xmlOutFilePath);
            XmlNodeList nodeList = XMLDoc.SelectSingleNode("Root").ChildNodes;
            XmlElement nodeElement = null;
            XmlNodeList listNode = null;
            for (int i = 0; i < nodeList.Count; i++)
            {
                nodeElement = (XmlElement)nodeList[i];
                switch (nodeElement.Name)
                {
                    case "Infomation":
                        {
                            listNode = nodeElement.ChildNodes;
                            for (int j = 0; j < listNode.Count; j++)
                            {
                                XmlElement element = (XmlElement)listNode[j];
                                switch (element.Name)
                                {
                                    case "Wave":
                                    case "WaveScore":
                                    case "WaveCountDown":
                                    case "Health":
                                        // These are the values of the bundled save, which
                                        // holds no game.
                                        element.FirstChild.Value = "0"; break;
                                    case "StoreTower":
                                    case "SelectionTower": element.FirstChild.Value = "Null"; break;
                                }
                            }
                            break;
                        }
                    case "Tower":
                    case "Enemy":
                    case "CreateEnemy":
                            // RemoveAll empties each list element.
                            nodeElement.RemoveAll(); break;                            
                }
            }
            // Only the file changes; the cached flags and any lists already handed out are not
            // touched.
            XMLDoc.Save(xmlOutFilePath);
        }
    }

    #endregion

    #region 请求加载资源
    /// <summary>
    /// 资源请求路径
    /// </summary>
    /// <returns>资源路径</returns>
    private static string AppContentPath()
    {
        // Android yields a jar:file URL into the package's assets folder and iPhone the Raw folder
        // under dataPath; every other platform gets an empty string.
        string path = string.Empty;
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                path = "jar:file://" + Application.dataPath + "!/assets/";
                break;
            case RuntimePlatform.IPhonePlayer:
                path = Application.dataPath + "/Raw/";
                break;
        }
        return path;
    }
    /// <summary>
    /// 读取炮塔数据
    /// </summary>
    /// <param name="xmlNodeList">炮塔数据节点</param>
    /// <param name="type">炮塔类型</param>
    private static void LoadTowerData(XmlNodeList xmlNodeList,TowerType type)
    {
        // Expects three elements in xmlNodeList, whose attributes hold damage, range and type
        // values in that order, each read by attribute position 0 to 5, so every element needs at
        // least six attributes.
        switch (type)
        {
            case TowerType.Red:
                XmlElement element = (XmlElement)xmlNodeList[0];
                for (int i = 0; i < 6; i++)
                {
                    // Entries are added and then addressed with [i], so the colour's list must be
                    // empty beforehand; on a second call new entries are appended after the old
                    // six while [i] still writes into the first six.
                    RedTowerDataList.Add(new TowerData());
                    RedTowerDataList[i].damage = int.Parse(element.Attributes[i].Value);
                }
                // The range and type loops fill the six entries created by the damage loop, so the
                // damage element has to be handled first.
                element = (XmlElement)xmlNodeList[1];
                for (int i = 0; i < 6; i++)
                {
                    RedTowerDataList[i].range = float.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[2];
                for (int i = 0; i < 6; i++)
                {
                    RedTowerDataList[i].type = float.Parse(element.Attributes[i].Value);
                }
                break;
            case TowerType.Yellow:
                element = (XmlElement)xmlNodeList[0];
                for (int i = 0; i < 6; i++)
                {
                    YellowTowerDataList.Add(new TowerData());
                    YellowTowerDataList[i].damage = int.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[1];
                for (int i = 0; i < 6; i++)
                {
                    YellowTowerDataList[i].range = float.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[2];
                for (int i = 0; i < 6; i++)
                {
                    YellowTowerDataList[i].type = float.Parse(element.Attributes[i].Value);
                }
                break;
            case TowerType.Green:
                element = (XmlElement)xmlNodeList[0];
                for (int i = 0; i < 6; i++)
                {
                    GreenTowerDataList.Add(new TowerData());
                    GreenTowerDataList[i].damage = int.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[1];
                for (int i = 0; i < 6; i++)
                {
                    GreenTowerDataList[i].range = float.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[2];
                for (int i = 0; i < 6; i++)
                {
                    GreenTowerDataList[i].type = float.Parse(element.Attributes[i].Value);
                }
                break;
            case TowerType.Blue:
                element = (XmlElement)xmlNodeList[0];
                for (int i = 0; i < 6; i++)
                {
                    BlueTowerDataList.Add(new TowerData());
                    BlueTowerDataList[i].damage = int.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[1];
                for (int i = 0; i < 6; i++)
                {
                    BlueTowerDataList[i].range = float.Parse(element.Attributes[i].Value);
                }
                element = (XmlElement)xmlNodeList[2];
                for (int i = 0; i < 6; i++)
                {
                    BlueTowerDataList[i].type = float.Parse(element.Attributes[i].Value);
                }
                break;
        }
    }
    #endregion
}
/// <summary>
/// XmlInfomation结构体
/// </summary>
public struct XmlInfomation
{
    /// <summary>
    /// Value type holding one saved game's wave state; when no game is saved, the two strings hold
    /// the text Null, as written by RestoreXml.
    /// </summary>
    public int wave;
    public float waveCountDown;
    public int waveScore;
    public int health;
    public string storeTower;
    public string selectionTower;
    public XmlInfomation(int xmlWave,float xmlWaveCountDown, int xmlWaveScore, int xmlHealth, string xmlStoreTower,string xmlSelectionTower)
    {
        wave = xmlWave;
        waveCountDown = xmlWaveCountDown;
        waveScore = xmlWaveScore;
        health = xmlHealth;
        storeTower = xmlStoreTower;
        selectionTower = xmlSelectionTower;
    }
}
/// <summary>
/// XmlEnemyData类
/// </summary>
public class XmlEnemyData
{
    /// <summary>
    /// One saved enemy, with the same fields as the Name, VecX, VecY, Health and Buff attributes of
    /// an Enemy child in SaveData.xml.
    /// </summary>
    public string name;
    public float vecX;
    public float vecY;
    public int health;
    public int buff;
    public XmlEnemyData(string enemyName, float enemyVecX, float enemyVecY, int enemyHealth, int enemyBuff)
    {
        name = enemyName;
        vecX = enemyVecX;
        vecY = enemyVecY;
        health = enemyHealth;
        buff = enemyBuff;
    }
}
/// <summary>
/// XmlTowerData类
/// </summary>
public class XmlTowerData
{
    /// <summary>
    /// One saved tower as read from or written to a Tower child: a name, an integer position and a
    /// float buff.
    /// </summary>
    public string name;
    public int pos;
    public float buff;
    public XmlTowerData(string towerName, int towerPos, float towerBuff)
    {
        name = towerName;
        pos = towerPos;
        buff = towerBuff;
    }
}
/// <summary>
/// Describes a contiguous run of vertex indices, six per unit of length, fixed at construction and
/// exposed through read-only properties.
/// </summary>
public class Line
{
    private int _startVertexIndex;
    private int _endVertexIndex;
    private int _vertexCount;

    public Line(int startVertexIndex, int length)
    {
        _startVertexIndex = startVertexIndex;
        // The end index is inclusive: with startVertexIndex 10 and length 3, VertexCount is 18 and
        // EndVertexIndex is 10 + 18 - 1 = 27; a length of 0 gives a count of 0 and an end one
        // below the start.
        _endVertexIndex = length * 6 - 1 + startVertexIndex;
        _vertexCount = length * 6;
    }

    public int StartVertexIndex
    {
        get { return _startVertexIndex; }
    }

    public int EndVertexIndex
    {
        get { return _endVertexIndex; }
    }

    public int VertexCount
    {
        get { return _vertexCount; }
    }
}
