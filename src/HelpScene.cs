using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 帮助界面
/// </summary>
public class HelpScene : MonoBehaviour
{
    public Button backButton;
    // Use this for initialization
    void Start()
    {
        backButton.onClick.AddListener(() => {
            SceneManager.LoadScene(0);
        });
    }

    // Update is called once per frame
    void Update()
    {

    }
}
