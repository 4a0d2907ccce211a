/*
 * Sets the bar's x scale to the value and shifts it left by (1 - value) * 2.2, so 0.5 gives x =
 * -1.1.
 */
using UnityEngine;
//进度条的SpriteSlider控制脚本
public class SpriteSlider : MonoBehaviour
{

    [SerializeField]
    public Transform front;

    
    public float m_value;

    public float Value
    {
        get { return m_value; }
        set
        {
            m_value = value;
            front.localScale = new Vector3(m_value, 1);
            front.localPosition = new Vector3((1 - m_value) * -2.2f, 0, 0);
        }
    }

}
