/*
 * Shows a bobbing highlight on a selected cell. Run initialises on first use, shows the renderer,
 * plays an endless up-and-down tween and disables the collider. Stop rewinds and hides it, then
 * re-enables the collider.
 */
using UnityEngine;
using DG.Tweening;
/// <summary>
/// 选中格子 效果
/// </summary>
public class Effect : MonoBehaviour
{
    private Renderer cube;
    private Tweener tween;
    private Collider thisCollider;
    public bool running = false;

    private void Init()
    {
        cube = GetComponent<Renderer>();
        thisCollider = GetComponent<Collider>();
        cube.enabled = false;
        // Unscaled update keeps it moving while time is paused. Auto-kill is off so that Restart
        // can reuse the tween after each two-leg yoyo.
        tween = cube.transform.DOLocalMoveY(0.12f, 1f).SetUpdate(true).SetAutoKill(false);
        tween.SetLoops(2, LoopType.Yoyo).OnComplete(() => {
            tween.Restart();
        });
        tween.Pause();
    }
    public void Run()
    {
        if (cube == null)
        {
            Init();
        }
        cube.enabled = true;
        tween.Play();
        running = true;
        thisCollider.enabled = false;
    }
    public void Stop()
    {
        tween.Rewind();
        tween.Pause();
        cube.enabled = false;
        running = false;
        thisCollider.enabled = true;
    }

}
