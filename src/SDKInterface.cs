/*
 * Bridges the game to the Android activity. On Android, most public methods fetch the current
 * activity and call a Java method on it, usually one with the same name; on other platforms they
 * return with no effect or with a fixed answer. One scene object named SDKInterface survives scene
 * loads. In its Start it checks the hash code of the object returned by the activity's
 * GetSignature, calls Application.Quit if the check fails, then reports FirstSceneLoaded. Ad calls
 * are skipped while XmlOperation.IsUnAvert returns true, and video ads also wait out a two-hour
 * gap stored in PlayerPrefs.
 */
using System;
using UnityEngine;

public class SDKInterface : MonoBehaviour
{
    static SDKInterface instance = null;

    static public SDKInterface Instance()
    {
        // The object is found by GameObject name the first time and then cached; if no object is
        // named SDKInterface, obj is null and GetComponent throws.
        if (instance == null)
        {
            GameObject obj = GameObject.Find("SDKInterface");
            instance = obj.GetComponent<SDKInterface>();
        }

        return instance;
    }

	void Awake()
	{
	}
	
	// Use this for initialization
	void Start ()
	{
	    // A copy arriving with a later scene finds that the cached instance is not itself and
	    // destroys its own GameObject, so only the first one persists.
	    if (Instance() != this)
	    {
	        Destroy(this.gameObject);
	        return;
	    }

	    DontDestroyOnLoad(this.gameObject);

        //初始化失败直接退出
        if (!Init())
            Application.Quit();

        FirstSceneLoaded();
    }
	
	bool Init()
	{
		// Non-Android platforms, the editor included, skip the check and pass.
		if (Application.platform != RuntimePlatform.Android)
		{
		    return true;
		}

	    //签名验证
	    try
	    {
	        AndroidJavaObject jo = GetJavaObject();
            AndroidJavaObject obj = jo.Call<AndroidJavaObject>("GetSignature");

            // The returned object's hashCode is compared with a fixed constant. Any other value,
            // or any exception from these Java calls, makes Init return false.
            int hashCode = obj.Call<int>("hashCode");

            if (hashCode == -1982167723)
	            return true;
	    }
        catch (System.Exception)
	    {
	        return false;
	    }

        return false;
	}

    private AndroidJavaObject GetJavaObject()
    {
        // UnityPlayer.currentActivity is the activity hosting the Unity player, and every bridge
        // call in this class targets it; a new AndroidJavaClass is built on each call.
        AndroidJavaClass jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        return jo.GetStatic<AndroidJavaObject>("currentActivity");
    }

    public void FirstSceneLoaded()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("FirstSceneLoaded");
    }

    public void SubmitScore(int score)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        // Arguments are boxed into an object array, which AndroidJavaObject.Call passes on as the
        // Java method's parameters.
        jo.Call("submitScore", new object[] { score });
    }

    public void ShowLeaderboard()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("showLeaderboard");
    }

    public void ShowBannerAd()
    {
        // The ad check runs before the platform check, and both must pass before the Java call is
        // made.
        if (!IsCanShowAd())
        {
            return;
        }

        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowBannerAd");
        
    }

    public void HideBannerAd()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("HideBannerAd");
    }

    public void ShowInterstitialAdPause()
    {
        if (!IsCanShowAd())
        {
            return;
        }


        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowInterstitialAdPause");
    }

    public void ShowInterstitialAdFail()
    {
        if (!IsCanShowAd())
        {
            return;
        }


        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowInterstitialAdFail");
    }

    public void ShowInterstitialAdBefore()
    {
        if (!IsCanShowAd())
        {
            return;
        }


        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowInterstitialAdBefore");
    }

    public void ShowInterstitialAdAfter()
    {
        if (!IsCanShowAd())
        {
            return;
        }

        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowInterstitialAdAfter");
    }

    public void ExitGameAd()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        // This calls the activity's onBackPressed rather than a method named after this one.
        jo.Call("onBackPressed");
    }

    public void ShowNativeAd(int width, int height, int x, int y)
    {
        if (!IsCanShowAd())
        {
            return;
        }

        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowNativeAd", new object[] { width, height, x, y });
    }

    public void HideNativeAd()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("HideNativeAd");
    }

    public bool HasNativeAd()
    {
        if (!IsCanShowAd())
        {
            return false;
        }

        if (Application.platform != RuntimePlatform.Android)
        {
            // Off Android this answers true whenever ads are allowed, so callers see a native ad
            // as available in the editor.
            return true;
            
        }
        AndroidJavaObject jo = GetJavaObject();
        return jo.Call<bool>("HasNativeAd");
    }

    public void ShowMoreAd()
    {
    }

    public bool HasMoreAd()
    {
        return false;
    }

    public void ShowVideoAd()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject jo = GetJavaObject();
            jo.Call("ShowVideoAd");
        }

        //记录时间
        DateTime time = DateTime.Now;
        // Ticks count 100-nanosecond intervals from DateTime's minimum value, so TotalHours is an
        // absolute hour count. It is stored as text because PlayerPrefs has no double setter, and
        // it is recorded on every platform.
        TimeSpan tt = new TimeSpan(time.Ticks);
        PlayerPrefs.SetString("ShowVideoAdTime", tt.TotalHours.ToString());
    }

    public bool HasVideoAd()
    {
        TimeSpan dt = new TimeSpan(DateTime.Now.Ticks);
        // With no stored time, the default "0" makes the difference huge, so the first check
        // passes. If 100.0 is stored and now is 101.5, the difference is 1.5, which is under 2, so
        // no video is offered.
        double totalHour = dt.TotalHours - double.Parse(PlayerPrefs.GetString("ShowVideoAdTime", "0"));
        if (totalHour < 2d)
        {
            return false;
        }

        if (Application.platform != RuntimePlatform.Android)
        {
            // Off Android the answer is false even after the gap has passed.
            return false;
        }
        AndroidJavaObject jo = GetJavaObject();
        return jo.Call<bool>("HasVideoAd");
    }

    // 积分墙
    public void ShowOfferAd()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ShowOfferAd");
    }

    public bool HasOfferAd()
    {
        return false;
    }

    public void OfferTaskOk(string num)
    {
    }

    // 自由位置广告
    public void ShowIconAd(int width, int height, int x, int y)
    {
    }

    public void HideIconAd()
    {
    }

    public bool HasIconAd()
    {
        return false;
    }

    public void ShowGiftAd()
    {
    }

    public bool HasGiftAd()
    {
        return false;
    }

    public void Purchase(string sku)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject jo = GetJavaObject();
            jo.Call("Purchase", new object[] { sku });
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            // In the Windows editor the purchase succeeds at once through PurchaseOk; other
            // non-Android platforms do nothing.
            PurchaseOk(sku);
        }
    }


    public void PurchaseOk(string sku)
    {
        Debug.Log("PurchaseOk" + sku);

        // Passes true to XmlOperation.SaveSettingUnAdvert, the setting that IsCanShowAd reads back
        // through XmlOperation.IsUnAvert.
        XmlOperation.SaveSettingUnAdvert(true);
    }

    public void Vibrate(long time)
    {

        if (Application.platform == RuntimePlatform.Android)
        {
            Handheld.Vibrate();
        }
    }

    
    private bool IsCanShowAd()
    {
        // Ads are allowed exactly while XmlOperation.IsUnAvert returns false.
        return !XmlOperation.IsUnAvert();
    }
    
    public void StartLevel(int level)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
            
        }
        AndroidJavaObject jo = GetJavaObject();
        // This and the level, tower, item and lottery calls below forward their single int
        // unchanged to the Java method of the same name.
        jo.Call("StartLevel", new object[] {level});
    }

    public void FinishLevel(int level)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;

        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("FinishLevel",new object[] { level });
    }

    public void FailLevel(int level)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;

        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("FailLevel", new object[] {level});
    }

    public void ChouJiang(int gems)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("ChouJiang", new object[] {gems});
    }

    public void CreateTower(int towerId)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("CreateTower", new object[] { towerId });
    }

    public void DisenchantTower(int towerId)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("DisenchantTower", new object[] { towerId });
    }

    public void QuitLevel(int levelNum)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("QuitLevel", new object[] { levelNum });
    }

    public void UseItem(int itemIndex)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        jo.Call("UseItem", new object[] { itemIndex });
    }

    public void GotoRate()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject jo = GetJavaObject();
        // Calls the Java method Rate.
        jo.Call("Rate");
    }

}
