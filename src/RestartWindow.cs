/*
 * Finds the Restart and Continue child buttons by name at Start. Each one sends a single global
 * message that decides whether the save is loaded, then plays the button-press sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestartWindow : MonoBehaviour, IMsgSender
{
    private void Start()
    {
        Button restart = transform.Find("Restart").GetComponent<Button>();
        Button _continue = transform.Find("Continue").GetComponent<Button>();
        restart.onClick.AddListener(()=> 
        {
            QMsgDispatcher.SendGlobalMsg(this, MsgName.DontLoadSaveAndContinueGame);
            AudioController.Instance.SoundPlay(AudioName.PressButtonSound);
        
        });
        _continue.onClick.AddListener(()=> 
        {
            QMsgDispatcher.SendGlobalMsg(this, MsgName.LoadSaveAndRestartGame);
            AudioController.Instance.SoundPlay(AudioName.PressButtonSound);
        
        });

    }
}
