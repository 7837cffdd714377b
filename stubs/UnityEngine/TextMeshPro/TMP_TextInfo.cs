// Stand-in for TextMeshPro's text info (per-character layout and links), so SevenUI builds and runs without TextMeshPro.
using UnityEngine;

namespace TMPro;

public class TMP_TextInfo
{
    public int characterCount;
    public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    public int linkCount;
    public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
}

public struct TMP_Vertex
{
    public Vector3 position;
}

// Positions are in the text's local space, from its last layout.
public struct TMP_CharacterInfo
{
    public bool isVisible;
    public float pointSize, origin, xAdvance, baseLine;
    public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    public TMP_Vertex vertex_BL, vertex_TL;
}

public struct TMP_LinkInfo
{
    public int linkTextfirstCharacterIndex;
    public int linkTextLength;
    internal string id;

    public string GetLinkID() => id;
}
