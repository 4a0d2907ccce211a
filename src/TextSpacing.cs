/*
 * Widens letter spacing on the sibling Text by shifting each character's vertices right by
 * _textSpacing times the character's position in its line. The text is split on newlines so each
 * line restarts at zero offset. Shifted values are written into the vertex helper's quad store
 * through SetUIVertex.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//创建中找到 UI -> Effects -> TextSpacing 即可生成
[AddComponentMenu("UI/Effects/TextSpacing")]
public class TextSpacing : BaseMeshEffect
{
    //文本间距
    public float _textSpacing = 1f;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount == 0)
        {
            return;
        }

        Text text = GetComponent<Text>();

        if (text == null)
        {
            Debug.LogError("Missing Text component");
            return;
        }

        //获取到所有的网格顶点
        List<UIVertex> vertexs = new List<UIVertex>();
        vh.GetUIVertexStream(vertexs);

        int indexCount = vh.currentIndexCount;

        //按照换行符切割数据中的字符串，得到每一行的字符列表
        string[] psz = text.text.Split('\n');

        //每一行组成一个 Line 数据
        Line[] lines = new Line[psz.Length];
        for (int i = 0; i < lines.Length; i++)
        {
            if (i == 0)
            {
                //首行的起始网格顶点下标为 0，结束顶点的下标根据字符数量来计算，另外因为换行符也占一个网格顶点，所以加 1
                lines[i] = new Line(0, psz[i].Length + 1);
            }
            else if (i > 0 && i < lines.Length - 1)
            {
                //之后行的起始网格顶点的下标为上一行的最后一个网格顶点下标加 1，因为上一行的换行符也占一个网格顶点所以加 1
                lines[i] = new Line(lines[i - 1].EndVertexIndex + 1, psz[i].Length + 1);
            }
            else
            {
                //末行的起始网格顶点的下标为上一行的最后一个网格顶点下标加 1，因为上一行的换行符也占一个网格顶点所以加 1
                //末行没有换行符，末尾顶点的下标等于 起始顶点坐标 + 字符数量 -1
                lines[i] = new Line(lines[i - 1].EndVertexIndex + 1, psz[i].Length);
            }
        }

        for (int i = 0; i < lines.Length; i++)
        {
            //偏移每个顶点位置
            for (int j = lines[i].StartVertexIndex + 6; j <= lines[i].EndVertexIndex; j++)
            {
                if (j < 0 || j >= vertexs.Count) //判断下标是否超出范围
                {
                    continue;
                }

                UIVertex temp = vertexs[j];  //遍历所有网格顶点
                // (j - start) / 6 is the character's position in its line, because the stream
                // lists six vertices per character. With _textSpacing 2 and a start of 12, vertex
                // 26 gives 14 / 6 = 2, a shift of 4. The loop starts six vertices in, so each
                // line's first character stays put.
                temp.position += new Vector3(_textSpacing * ((j - lines[i].StartVertexIndex) / 6), 0, 0); //从首行起始下标循环到末行结束行标，用每个顶点的坐标加上整行所有字符的间距得到每个顶点的偏移坐标
                vertexs[j] = temp; //对点缓存进行修改

                //因为 unity 4个顶点组成一个字符，每六个顶点之后才是下一个字符，当相对下标为 0，1, 2 时顶点需要加上 2个字符间距
                //为 3 时需要加上 3 个字符间距，所以对应的是每相邻的6个顶点的一、二个顶点偏移间距
                //4、5个顶点是第四个顶点的复制，再加上一个顶点是首个顶点的复制，第四个顶点和第一个顶点需要特殊处理
                //为了简化所以只对一、二、三、偏移间距进行计算和赋值
                if (j % 6 <= 2)
                    vh.SetUIVertex(temp, j / 6 * 4 + j % 6);

                // SetUIVertex addresses four corners per character, not six stream vertices.
                // Stream offsets 0 to 2 map to corners 0 to 2, and offset 4 maps to corner 3, so j
                // = 10 writes corner 1*4+3 = 7. Offsets 3 and 5 repeat corners that are already
                // written.
                if (j % 6 == 4) //在每相邻的 6 个顶点中给第四个顶点赋值
                    vh.SetUIVertex(temp, j / 6 * 4 + j % 6 - 1);
            }
        }
    }
}
