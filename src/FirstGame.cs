/*
 * Runs a four-step first-play tutorial while game time is frozen. Start loads four guidance
 * prefabs and launches a coroutine. The coroutine shows each panel in turn on the Canvas with a
 * pulsing click hint. It waits about half a second, then waits for a left click before destroying
 * the panel and moving on. Update stores the click flag that the coroutine reads. After the last
 * panel, the first-game setting is saved as false, time is restored and the component removes
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class FirstGame : MonoBehaviour
{
    private Color halfAlpha = new Color(1, 1, 1, 0.3f);
    private Tweener tween;

    private bool click;//是否点击当引导图片
    private GameObject towerIcon;

    GameObject guidance0Perfab;
    GameObject guidance0;
    GameObject guidance1Perfab;
    GameObject guidance1;
    GameObject guidance2Perfab;
    GameObject guidance2;
    GameObject guidance3Perfab;
    GameObject guidance3;
    Transform Canves;
    UIController ui;
    Image clickTipsImage;
    // Use this for initialization
    void Start()
    {
        //把时间速度设置为0
        Time.timeScale = 0;

        // Prefabs come from a Resources folder. The four steps differ only in which prefab they
        // instantiate.
        guidance0Perfab = Resources.Load<GameObject>("Prefabs/FirstGame/FirstGameCanves0");
        guidance1Perfab = Resources.Load<GameObject>("Prefabs/FirstGame/FirstGameCanves1");
        guidance2Perfab = Resources.Load<GameObject>("Prefabs/FirstGame/FirstGameCanves2");
        guidance3Perfab = Resources.Load<GameObject>("Prefabs/FirstGame/FirstGameCanves3");
        // The panels are parented under the object named Canvas, so a scene without it fails here.
        Canves = GameObject.Find("Canvas").transform;
        ui = Canves.GetComponent<UIController>();
        StartCoroutine(BeginFirstGame());
    }

    // Update is called once per frame
    void Update()
    {
        // This is true only on the frame the button goes down. The coroutine resumes after Update
        // in the same frame, so it sees this frame's value.
        click = Input.GetMouseButtonDown(0);

    }
    private IEnumerator BeginFirstGame()
    {
        Time.timeScale = 0; Debug.Log("显示指引0");
        guidance0 = Instantiate(guidance0Perfab, Canves);
        guidance0.transform.localPosition = Vector3.zero;
        guidance0.transform.localScale = Vector3.one;
        clickTipsImage = guidance0.transform.Find("ClickTips").GetComponent<Image>();
        // The hint fades to 30% alpha and back, then restarts forever. SetUpdate(true) makes it
        // animate on unscaled time while timeScale is 0.
        tween = clickTipsImage.DOColor(halfAlpha, 0.7f).SetUpdate(true).SetAutoKill(false);
        tween.SetLoops(2, LoopType.Yoyo).OnComplete(() => {
            tween.Restart();
        });

        float timesp = 0;
        // Time.deltaTime is zero at timeScale 0, so the loop adds the fixed step once per frame
        // instead. This gives a frame-based delay that stops the click which closed the last panel
        // from also closing this one.
        while (timesp <= 0.5f) {
            yield return null;
            timesp += Time.fixedDeltaTime;
        }
        //开始引导过程 
        while (true)
        {
            yield return null;
            if (click)
            {
                Destroy(guidance0);
                // The hint tween has auto-kill off, so it is killed explicitly, or it would keep
                // restarting on a destroyed image.
                tween.Kill();
                break;
            } 
        }
        Debug.Log("显示指引1");
        // Steps 1 to 3 repeat the same show, pulse, delay and wait-for-click pattern with the next
        // prefab.
        guidance1 = Instantiate(guidance1Perfab, Canves);
        guidance1.transform.localPosition = Vector3.zero;
        guidance1.transform.localScale = Vector3.one;
        clickTipsImage = guidance1.transform.Find("ClickTips").GetComponent<Image>();
        tween = clickTipsImage.DOColor(halfAlpha, 0.7f).SetUpdate(true).SetAutoKill(false);
        tween.SetLoops(2, LoopType.Yoyo).OnComplete(() => {
            tween.Restart();
        });

        timesp = 0;
        while (timesp <= 0.5f)
        {
            yield return null;
            timesp += Time.fixedDeltaTime;
        }
        while (true)
        {
            yield return null;
            if (click)
            {
                Destroy(guidance1);
                tween.Kill();
                break;
            }
        }
        Debug.Log("显示指引2");
        guidance2 = Instantiate(guidance2Perfab, Canves);
        guidance2.transform.localPosition = Vector3.zero;
        guidance2.transform.localScale = Vector3.one;
        clickTipsImage = guidance2.transform.Find("ClickTips").GetComponent<Image>();
        tween = clickTipsImage.DOColor(halfAlpha, 0.7f).SetUpdate(true).SetAutoKill(false);
        tween.SetLoops(2, LoopType.Yoyo).OnComplete(() => {
            tween.Restart();
        });

        timesp = 0;
        while (timesp <= 0.5f)
        {
            yield return null;
            timesp += Time.fixedDeltaTime;
        }
        while (true)
        {
            yield return null;
            if (click)
            {
                Destroy(guidance2);
                tween.Kill();
                break;
            }
        }
        Debug.Log("显示指引3");
        guidance3 = Instantiate(guidance3Perfab, Canves);
        guidance3.transform.localPosition = Vector3.zero;
        guidance3.transform.localScale = Vector3.one;
        clickTipsImage = guidance3.transform.Find("ClickTips").GetComponent<Image>();
        tween = clickTipsImage.DOColor(halfAlpha, 0.7f).SetUpdate(true).SetAutoKill(false);
        tween.SetLoops(2, LoopType.Yoyo).OnComplete(() => {
            tween.Restart();
        });

        timesp = 0;
        while (timesp <= 0.5f)
        {
            yield return null;
            timesp += Time.fixedDeltaTime;
        }
        while (true)
        {
            yield return null;
            if (click)
            {
                Destroy(guidance3);
                tween.Kill();
                break;
            }
        }

        //结束后  本身销毁，修改本地文件为不是首次登陆
        XmlOperation.SaveSettingFirstGame(false);
        // Time resumes only after the last panel is dismissed.
        Time.timeScale = 1;
        // This destroys only this component, not its GameObject.
        Destroy(this);
    }
}
