/*
 * Creates, hands out and takes back the game's runtime objects from a single persistent holder.
 * The Instance getter builds a "Pool" GameObject on first use, loads every prefab from Resources,
 * and starts a coroutine that pre-creates inactive bullets plus one synth and one range object.
 * Bullets, synths and ranges are reused: each Get takes the oldest parked object from its list or
 * instantiates a fresh one, and each Recycle deactivates it, parents it back under the pool
 * transform and appends it to the list. Enemies and towers are not kept: Get instantiates a new
 * copy every time, and Recycle destroys it after calling its component's OnRecycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour
{
    private static PoolManager instance;

    /// <summary>
    /// 单例模式
    /// </summary>
    public static PoolManager Instance
    {
        get
        {
            // The getter checks only its own cached field, so a PoolManager placed in a scene by
            // hand is not picked up; the first access creates a separate one.
            if (instance == null)
            {
                GameObject pool = new GameObject("Pool");

                instance = pool.AddComponent<PoolManager>();
                // pool must be set before Init, because every GetNew helper instantiates its clone
                // under this transform, and the preload coroutine calls them during Init.
                instance.pool = pool.transform;

                //创建一个对象池管理起来
                instance.Init();
                // Keeps the pool object, its parked objects and the cached instance alive across
                // scene loads, such as the one LoadingScene triggers.
                DontDestroyOnLoad(pool);
            }
            return instance;
        }
    }

    /// <summary>
    /// Parent for every new clone and every recycled object; a parked object sits at local position
    /// zero under it.
    /// </summary>
    public Transform pool;
    public GameObject EnemyBossPrefab;  //enemy的预制体
    public GameObject EnemyFissionBigPrefab;
    public GameObject EnemyFissionSmallPrefab;
    public GameObject EnemyNormalPrefab;
    public GameObject EnemySpeedPrefab;
    /// <summary>
    /// Each tower list holds six prefabs indexed by rank 0 to 5, filled by GetPrefab.
    /// </summary>
    public List<GameObject> TowerRedPrefabList;     //tower的预制体
    public List<GameObject> TowerYellowPrefabList;  //tower的预制体
    public List<GameObject> TowerGreenPrefabList;   //tower的预制体
    public List<GameObject> TowerBluePrefabList;    //tower的预制体
    public GameObject BulletRedPrefab;        //bullet的预制体
    public GameObject BulletRedHitPrefab;     //bullet的预制体
    public GameObject BulletYellowPrefab;    //bullet的预制体
    public GameObject BulletYellowHitPrefab; //bullet的预制体
    public GameObject BulletGreenPrefab;     //bullet的预制体
    public GameObject BulletBluePrefab;      //bullet的预制体
    public GameObject BulletBlueHitPrefab;   //bullet的预制体
    public GameObject SynthPrefab;           //Synth的预制体
    public GameObject RangePrefab;           //Range的预制体
    /// <summary>
    /// Number of objects created ahead of time for each bullet kind; synth and range preload a
    /// single object whatever this value is.
    /// </summary>
    public int preloadCount = 10;

    /// <summary>
    /// 预加载有关对象
    /// </summary>
    private IEnumerator PreloadOnStart()
    {
        // All nine lists are created before the first yield. StartCoroutine runs the body
        // synchronously up to that yield, so the lists exist, and the red bullets are ready, as
        // soon as Init returns.
        BulletRedPool = new List<GameObject>();
        BulletRedHitPool = new List<GameObject>();
        BulletYellowPool = new List<GameObject>();
        BulletYellowHitPool = new List<GameObject>();
        BulletGreenPool = new List<GameObject>();
        BulletBluePool = new List<GameObject>();
        BulletBlueHitPool = new List<GameObject>();
        SynthPool = new List<GameObject>();
        RangePool = new List<GameObject>();

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.Red);
            bullet.SetActive(false);
            BulletRedPool.Add(bullet);
        }

        // Yielding one frame between kinds spreads the instantiation cost: with preloadCount 10,
        // the seven kinds give 70 bullets across eight consecutive frames. Until a kind's turn
        // comes, GetBullet for it instantiates on demand.
        yield return null;

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.RedHit);
            bullet.SetActive(false);
            BulletRedHitPool.Add(bullet);
        }

        yield return null;

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.Yellow);
            bullet.SetActive(false);
            BulletYellowPool.Add(bullet);
        }

        yield return null;

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.YellowHit);
            bullet.SetActive(false);
            BulletYellowHitPool.Add(bullet);
        }

        yield return null;

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.Green);
            bullet.SetActive(false);
            BulletGreenPool.Add(bullet);
        }

        yield return null;

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.Blue);
            bullet.SetActive(false);
            BulletBluePool.Add(bullet);
        }

        yield return null;

        for (int i = 0; i < preloadCount; i++)
        {
            GameObject bullet = GetNewBullet(BulletType.BlueHit);
            bullet.SetActive(false);
            BulletBlueHitPool.Add(bullet);
        }

        yield return null;

        // Only one synth and one range are preloaded; GetSynth and GetRange create more whenever
        // their lists are empty.
        GameObject Synth = GetNewSynth();
        Synth.SetActive(false);
        SynthPool.Add(Synth);

        GameObject Range = GetNewRange();
        Range.SetActive(false);
        RangePool.Add(Range);
    }


    private void Init()
    {
        // Prefabs must be loaded before the coroutine starts, since its first frame already
        // instantiates red bullets.
        GetPrefab();
        StartCoroutine(PreloadOnStart());
    }

    /// <summary>
    /// 将Resources下面的预制体文件加载进来
    /// </summary>
    private void GetPrefab()
    {
        EnemyBossPrefab = Resources.Load<GameObject>("Prefabs/Enemy/Boss");
        EnemyFissionBigPrefab = Resources.Load<GameObject>("Prefabs/Enemy/FissionBig");
        EnemyFissionSmallPrefab = Resources.Load<GameObject>("Prefabs/Enemy/FissionSmall");
        EnemyNormalPrefab = Resources.Load<GameObject>("Prefabs/Enemy/Normal");
        EnemySpeedPrefab = Resources.Load<GameObject>("Prefabs/Enemy/Speed");
        // The rank digit is appended to these paths, e.g. "Prefabs/Tower/Red" plus 3 loads
        // "Prefabs/Tower/Red3".
        string RedTowerPath = "Prefabs/Tower/Red";
        string YellowTowerPath = "Prefabs/Tower/Yellow";
        string GreenTowerPath = "Prefabs/Tower/Green";
        string BlueTowerPath = "Prefabs/Tower/Blue";
        TowerRedPrefabList = new List<GameObject>();
        TowerYellowPrefabList = new List<GameObject>();
        TowerGreenPrefabList = new List<GameObject>();
        TowerBluePrefabList = new List<GameObject>();
        // i runs from 0 to 5 inclusive, giving six entries per colour, so the list index equals
        // the rank digit that GetTower uses.
        for (int i = 0; i <= 5; i++)
        {
            TowerRedPrefabList.Add(Resources.Load<GameObject>(RedTowerPath + i.ToString()));
            TowerYellowPrefabList.Add(Resources.Load<GameObject>(YellowTowerPath + i.ToString()));
            TowerGreenPrefabList.Add(Resources.Load<GameObject>(GreenTowerPath + i.ToString()));
            TowerBluePrefabList.Add(Resources.Load<GameObject>(BlueTowerPath + i.ToString()));
        }

        BulletRedPrefab = Resources.Load<GameObject>("Prefabs/Bullet/Red");
        BulletRedHitPrefab = Resources.Load<GameObject>("Prefabs/Bullet/RedHit");
        BulletYellowPrefab = Resources.Load<GameObject>("Prefabs/Bullet/Yellow");
        BulletYellowHitPrefab = Resources.Load<GameObject>("Prefabs/Bullet/YellowHit");
        BulletGreenPrefab = Resources.Load<GameObject>("Prefabs/Bullet/Green");
        BulletBluePrefab = Resources.Load<GameObject>("Prefabs/Bullet/Blue");
        BulletBlueHitPrefab = Resources.Load<GameObject>("Prefabs/Bullet/BlueHit");
        SynthPrefab = Resources.Load<GameObject>("Prefabs/Tower/Synth");
        RangePrefab = Resources.Load<GameObject>("Prefabs/Tower/AttackRange");
    }

    private List<GameObject> BulletRedPool;
    private List<GameObject> BulletRedHitPool;
    private List<GameObject> BulletYellowPool;
    private List<GameObject> BulletYellowHitPool;
    private List<GameObject> BulletGreenPool;
    private List<GameObject> BulletBluePool;
    private List<GameObject> BulletBlueHitPool;
    private List<GameObject> SynthPool;
    private List<GameObject> RangePool;


    /// <summary>
    /// 从池中获取敌人
    /// </summary>
    public GameObject GetEnemy(EnemyType type, bool active = true)
    {
        // Each call instantiates a fresh clone under the pool transform and then detaches it to
        // the scene root.
        GameObject enemy = GetNewEnemy(type);   //根据enemy种类生成或获取一个新的enemy

        // SetActive runs before OnGetEnemy, so when active is false the initialisation still runs,
        // on an inactive object.
        enemy.SetActive(active);     //是否激活
        enemy.transform.parent = null;

        //调用该物体的初始化方法
        enemy.GetComponent<EnemyControl>().OnGetEnemy();

        return enemy;
    }

    /// <summary>
    /// 销毁敌人
    /// </summary>
    public void RecycleEnemy(GameObject enemy)
    {
        //调用该物体的回收方法
        enemy.GetComponent<EnemyControl>().OnRecycle();
        // OnRecycle is called before Destroy is requested; the enemy never returns to a list.
        Destroy(enemy);

    }

    /// <summary>
    /// 从池中获取防御塔
    /// </summary>
    public GameObject GetTower(string towerName, bool active = true)
    {
        // The last character is the rank and the rest is a TowerType name: "Blue4" gives rank 4
        // and TowerType.Blue. Only single-digit ranks fit; a non-digit last character makes
        // int.Parse throw, and an unknown colour name makes Enum.Parse throw.
        int rank = int.Parse(towerName.Remove(0, towerName.Length - 1)); //获取towerName最后一位
        string typeString = towerName.Remove(towerName.Length - 1);  //获取towerName 去掉最后一位之后的string;
        TowerType type = (TowerType)(System.Enum.Parse(typeof(TowerType), typeString));
        // rank indexes a six-entry list, so only 0 to 5 are accepted; other values throw
        // ArgumentOutOfRangeException inside GetNewTower.
        GameObject tower = GetNewTower(type, rank);   //根据tower种类生成或获取一个新的tower

        tower.SetActive(active);     //是否激活

        tower.transform.parent = null;

        return tower;
    }


    /// <summary>
    /// 从池中获取防御塔
    /// </summary>
    public GameObject GetTower(TowerType type, int rank, bool active = true)
    {
        // Same as the string overload but with the type and rank already known; the result is
        // always a new clone.
        GameObject tower = GetNewTower(type, rank);   //根据tower种类生成或获取一个新的tower

        tower.SetActive(active);     //是否激活

        tower.transform.parent = null;

        return tower;
    }

    /// <summary>
    /// 销毁防御塔
    /// </summary>
    public void RecycleTower(GameObject tower)
    {
        //调用该物体的回收方法
        tower.GetComponent<TowerControl>().OnRecycle();
        Destroy(tower);
    }

    /// <summary>
    /// 从池中获取子弹
    /// </summary>
    public GameObject GetBullet(BulletType type, bool active = true)
    {
        GameObject bullet = null;
        // Each listed BulletType maps to its own list; these lists exist once the Instance getter
        // has run Init.
        List<GameObject> objectPool = null;

        //根据type类型确定objectPool的类型
        switch (type)
        {
            case BulletType.Red:
                objectPool = BulletRedPool;
                break;
            case BulletType.RedHit:
                objectPool = BulletRedHitPool;
                break;
            case BulletType.Yellow:
                objectPool = BulletYellowPool;
                break;
            case BulletType.YellowHit:
                objectPool = BulletYellowHitPool;
                break;
            case BulletType.Green:
                objectPool = BulletGreenPool;
                break;
            case BulletType.Blue:
                objectPool = BulletBluePool;
                break;
            case BulletType.BlueHit:
                objectPool = BulletBlueHitPool;
                break;
        }

        //如果池中有对象就从池中取
        if (objectPool.Count > 0)
        {
            // Takes from the front while RecycleBullet appends to the back, so parked bullets are
            // reused oldest first; removing element 0 shifts the remaining entries down.
            bullet = objectPool[0];
            objectPool.Remove(bullet);
        }
        else //如果没有就通过下面的方法生成子弹
        {
            bullet = GetNewBullet(type);   //根据bullet种类生成或获取一个新的bullet
        }

        bullet.SetActive(active);     //是否激活
        // Setting parent to null keeps the world position, which for a parked or freshly made
        // bullet is the pool transform's position.
        bullet.transform.parent = null;

        return bullet;
    }

    /// <summary>
    /// 销毁子弹
    /// </summary>
    public void RecycleBullet(GameObject bullet)
    {
        // Unity's overloaded == also treats a destroyed object as null, so both null and destroyed
        // bullets return here without effect.
        if (bullet == null)
        {
            return;
        }
        // The type comes from the object's name, which GetNewBullet stripped of "(Clone)": a clone
        // of the YellowHit prefab is named "YellowHit" and parses to BulletType.YellowHit. A
        // bullet renamed elsewhere makes Enum.Parse throw.
        BulletType type = (BulletType)(System.Enum.Parse(typeof(BulletType), bullet.name));

        //关闭子弹，设置子弹的父物体为池，重置子弹坐标
        bullet.SetActive(false);
        // Parenting under the pool with local position zero parks the bullet where fresh clones
        // start.
        bullet.transform.parent = pool;
        bullet.transform.localPosition = Vector3.zero;

        //根据type类型确定objectPool的类型
        switch (type)
        {
            case BulletType.Red:
                BulletRedPool.Add(bullet);
                break;
            case BulletType.RedHit:
                BulletRedHitPool.Add(bullet);
                break;
            case BulletType.Yellow:
                BulletYellowPool.Add(bullet);
                break;
            case BulletType.YellowHit:
                BulletYellowHitPool.Add(bullet);
                break;
            case BulletType.Green:
                BulletGreenPool.Add(bullet);
                break;
            case BulletType.Blue:
                BulletBluePool.Add(bullet);
                break;
            case BulletType.BlueHit:
                BulletBlueHitPool.Add(bullet);
                break;
        }


    }

    /// <summary>
    /// 从池中获取Synth
    /// </summary>
    public GameObject GetSynth(bool active = true)
    {
        GameObject Synth = null;


        //如果池中有对象就从池中取
        if (SynthPool.Count > 0)
        {
            // Same oldest-first reuse as GetBullet.
            Synth = SynthPool[0];
            SynthPool.Remove(Synth);
        }
        else //如果没有就通过下面的方法生成Synth
        {
            Synth = GetNewSynth();   //生成一个新的Synth
        }

        Synth.SetActive(active);     //是否激活
        Synth.transform.parent = null;

        return Synth;
    }

    /// <summary>
    /// 销毁synth
    /// </summary>
    public void RecycleSynth(GameObject Synth)
    {
        //关闭Synth，设置Synth的父物体为池，重置Synth坐标
        Synth.SetActive(false);
        Synth.transform.parent = pool;
        Synth.transform.localPosition = Vector3.zero;

        // There is no duplicate check: passing the same synth twice puts it in the list twice, so
        // two later GetSynth calls return the same object.
        SynthPool.Add(Synth);
    }

    /// <summary>
    /// 从池中获取Range
    /// </summary>
    public GameObject GetRange(bool active = true)
    {
        GameObject Range = null;


        //如果池中有对象就从池中取
        if (RangePool.Count > 0)
        {
            Range = RangePool[0];
            RangePool.Remove(Range);
        }
        else //如果没有就通过下面的方法生成Range
        {
            Range = GetNewRange();   //生成一个新的Range
        }

        Range.SetActive(active);     //是否激活
        Range.transform.parent = null;

        return Range;
    }

    /// <summary>
    /// 销毁Range
    /// </summary>
    public void RecycleRange(GameObject Range)
    {
        //关闭Range，设置Range的父物体为池，重置Range坐标
        Range.SetActive(false);
        // Parks the range exactly as RecycleSynth parks a synth, at local position zero under the
        // pool.
        Range.transform.parent = pool;
        Range.transform.localPosition = Vector3.zero;

        RangePool.Add(Range);
    }


    /// <summary>
    /// 生成新的敌人对象
    /// </summary>
    private GameObject GetNewEnemy(EnemyType type)
    {
        GameObject enemyObject = null;

        switch (type)
        {
            case EnemyType.Boss:
                enemyObject = GameObject.Instantiate(EnemyBossPrefab, pool);
                break;
            case EnemyType.FissionBig:
                enemyObject = GameObject.Instantiate(EnemyFissionBigPrefab, pool);
                break;
            case EnemyType.FissionSmall:
                enemyObject = GameObject.Instantiate(EnemyFissionSmallPrefab, pool);
                break;
            case EnemyType.Normal:
                enemyObject = GameObject.Instantiate(EnemyNormalPrefab, pool);
                break;
            case EnemyType.Speed:
                enemyObject = GameObject.Instantiate(EnemySpeedPrefab, pool);
                break;
        }

        // Each GetNew helper resets the clone to local position zero under the pool before
        // returning it.
        enemyObject.transform.localPosition = Vector3.zero;
        // A scale of one replaces whatever scale the prefab root had.
        enemyObject.transform.localScale = Vector3.one;
        // Replace removes every "(Clone)" in the name, e.g. "Normal(Clone)" becomes "Normal", so
        // the name equals the prefab's.
        enemyObject.name = enemyObject.name.Replace("(Clone)", string.Empty);

        return enemyObject;
    }

    /// <summary>
    /// 生成新的防御塔对象
    /// </summary>
    private GameObject GetNewTower(TowerType type, int rank)
    {
        GameObject towerObject = null;

        switch (type)
        {
            case TowerType.Red:
                towerObject = GameObject.Instantiate(TowerRedPrefabList[rank], pool);
                break;
            case TowerType.Yellow:
                towerObject = GameObject.Instantiate(TowerYellowPrefabList[rank], pool);
                break;
            case TowerType.Green:
                towerObject = GameObject.Instantiate(TowerGreenPrefabList[rank], pool);
                break;
            case TowerType.Blue:
                towerObject = GameObject.Instantiate(TowerBluePrefabList[rank], pool);
                break;

        }
        towerObject.transform.localPosition = Vector3.zero;
        // Towers get the same position, scale and name normalisation as enemies.
        towerObject.transform.localScale = Vector3.one;
        towerObject.name = towerObject.name.Replace("(Clone)", string.Empty);

        return towerObject;
    }

    /// <summary>
    /// 生成新的子弹对象
    /// </summary>
    private GameObject GetNewBullet(BulletType type)
    {
        GameObject bulletObject = null;

        switch (type)
        {
            case BulletType.Red:
                bulletObject = GameObject.Instantiate(BulletRedPrefab, pool);
                break;
            case BulletType.Yellow:
                bulletObject =  GameObject.Instantiate(BulletYellowPrefab, pool);
                break;
            case BulletType.Green:
                bulletObject = GameObject.Instantiate(BulletGreenPrefab, pool);
                break;
            case BulletType.Blue:
                bulletObject =  GameObject.Instantiate(BulletBluePrefab, pool);
                break;
            case BulletType.RedHit:
                bulletObject =  GameObject.Instantiate(BulletRedHitPrefab, pool);
                break;
            case BulletType.YellowHit:
                bulletObject = GameObject.Instantiate(BulletYellowHitPrefab, pool);
                break;
            case BulletType.BlueHit:
                bulletObject = GameObject.Instantiate(BulletBlueHitPrefab, pool);
                break;
        }

        bulletObject.transform.localPosition = Vector3.zero;
        bulletObject.transform.localScale = Vector3.one;
        // RecycleBullet parses this stripped name back into a BulletType, so this line and that
        // parse depend on each other.
        bulletObject.name = bulletObject.name.Replace("(Clone)", string.Empty);

        return bulletObject;
    }

    private GameObject GetNewSynth()
    {
        GameObject SynthObject = GameObject.Instantiate(SynthPrefab, pool);
        SynthObject.transform.localPosition = Vector3.zero;
        SynthObject.transform.localScale = Vector3.one;
        SynthObject.name = SynthObject.name.Replace("(Clone)", string.Empty);

        return SynthObject;
    }

    private GameObject GetNewRange()
    {
        GameObject RangeObject = GameObject.Instantiate(RangePrefab, pool);
        RangeObject.transform.localPosition = Vector3.zero;
        RangeObject.transform.localScale = Vector3.one;
        RangeObject.name = RangeObject.name.Replace("(Clone)", string.Empty);

        return RangeObject;
    }
}
