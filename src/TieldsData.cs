/*
 * Describes a square grid of gridWidthNum × gridWidthNum diamond tiles and converts between tile
 * numbers, flat indices (x + y·width) and map points. Init sets the tile pixel width and builds
 * the forward and inverse conversion factors and the pivot. It also allocates a ByteDatasList
 * sized to the tile count, so Init must run before any conversion or data call. The byte data can
 * be saved as base64 or to a file.
 */
using System;
using System.IO;
using UnityEngine;

public class TieldsData
{
    [SerializeField]
    public int gridWidthNum;

    Vector2 matrixA1;
    Vector2 matrixA2;
    Vector2 matrixB1;
    Vector2 matrixB2;
    Vector2 mapPivot;

    [NonSerialized]
    public int gridPixleWidth = 0;

    [NonSerialized]
    public int halfPixleWidth = 0;

    [NonSerialized]
    private ByteDatasList byteArrayList = null;

    [SerializeField]
    public string base64;

    /// <summary>
    /// Numbered from zero: flat is 0 and hill is 7.
    /// </summary>
    public enum TieldType
    {
        flat = 0,
        landscaped,
        road,
        forest,
        lake,
        mountain,
        building,
        hill,
    }

    [Serializable]
    public class TieldStyleInfo
    {
        public string name = "未命名";
        public int styleId = 0;
        public string pic;
        public int holdId = 0;
        public int holdSize = 0;
        public int density = 0;
        public Vector2 anchor;
        public Vector2 drawSize;

        /// <summary>
        /// The texture is not serialized. Only the path in pic is stored.
        /// </summary>
        [NonSerialized]
        public Texture2D texture;
    }

    public void Init(int gridNum, int gridWidth)
    {
        gridPixleWidth = gridWidth;
        gridWidthNum = gridNum;
        UpdateParameter();
    }

    public Vector2 GetMapPivot()
    {
        return mapPivot;
    }

    void UpdateParameter()
    {
        halfPixleWidth = gridPixleWidth / 2;
        // The inverse maps map points to tiles. A tile is gridPixleWidth wide and half as tall, so
        // tx = x/w - y/(w/2) and ty = x/w + y/(w/2).
        matrixA1 = new Vector2(1.0f / gridPixleWidth, -1.0f / halfPixleWidth);
        matrixA2 = new Vector2(1.0f / gridPixleWidth, 1.0f / halfPixleWidth);
        // The forward mapping is x = w/2·(tx+ty) and y = w/4·(ty-tx). Example: w=64 and tile
        // (0,0), whose centre is (0.5,0.5), gives (32,0) before the pivot.
        matrixB1 = new Vector2(gridPixleWidth / 2f, gridPixleWidth / 2f);
        matrixB2 = new Vector2(halfPixleWidth / -2f, halfPixleWidth / 2f);
        // Shifting x by -N·w/2 centres the map horizontally. Tile (0,0) sits at the left corner,
        // and x spans -N·w/2 to N·w/2.
        mapPivot = new Vector2(-1 * gridWidthNum * gridPixleWidth * 0.5f, 0);
        byteArrayList = new ByteDatasList(CalcTotalNum(gridWidthNum));
    }

    static public int CalcTotalNum(int gridNum)
    {
        return gridNum * gridNum;
    }

    public bool GetMapPointWithIndex(int index, out Vector2 v)
    {
        if (GetTieldNumWithIndex(index, out v))
        {
            return GetMapPointWithTieldNum(v, out v);
        }
        v.x = -1;
        v.y = -1;
        return false;
    }

    public bool GetMapPointWithTieldNum(int xNum, int yNum, out Vector2 point)
    {
        Vector2 v = new Vector2(xNum, yNum);
        return GetMapPointWithTieldNum(v, out point);
    }

    public bool GetMapPointWithTieldNum(Vector2 tieldNum, out Vector2 point)
    {
        // The 0.5 offsets give the centre of the tile rather than its corner. This always returns
        // true, without a range check.
        tieldNum.x += 0.5f;
        tieldNum.y += 0.5f;
        point.x = matrixB1.x * tieldNum.x + matrixB1.y * tieldNum.y;
        point.y = matrixB2.x * tieldNum.x + matrixB2.y * tieldNum.y;
        point = point + mapPivot;
        return true;
    }

    public bool GetTieldNumWithIndex(int index, out Vector2 v)
    {
        if (index < 0 || index >= this.byteArrayList.Length)
        {
            v = new Vector2(-1, -1);
            return false;
        }
        int width = gridWidthNum;
        // Row-major: with width 4, index 10 gives (2,2).
        int x = (index % width);
        int y = index / width;
        v = new Vector2(x, y);
        return true;
    }

    //以obj中心而言
    public bool GetTieldNumWithMapPoint(Vector2 point, out Vector2 tieldNum)
    {
        Vector2 relative = point - mapPivot;
        Vector2 realNum;
        realNum.x = matrixA1.x * relative.x + matrixA1.y * relative.y;
        realNum.y = matrixA2.x * relative.x + matrixA2.y * relative.y;
        // Flooring finds the containing tile. Points off the grid still produce the out-of-range
        // numbers, and only the return value is false.
        realNum.x = Mathf.FloorToInt(realNum.x);
        realNum.y = Mathf.FloorToInt(realNum.y); 
        tieldNum = realNum;
        if (tieldNum.x >= 0 && tieldNum.y >= 0 && tieldNum.x < this.gridWidthNum && tieldNum.y < this.gridWidthNum)
            return true;
        return false;
    }

    public int newByteDatas(int initValue = 0)
    {
        int index = this.byteArrayList.newByteDatas();
        ByteDatas bds = this.byteArrayList.GetByteDatas(index);
        bds.fillData(initValue);
        return index;
    }

    public ByteDatas GetByteDatas(int index = 0)
    {
        if (this.byteArrayList == null || index >= this.byteArrayList.Length)
            return null;
        return this.byteArrayList[index];
    }
    #region Index
    public int GetTieldIndexWithNum(int x, int y)
    {
        // No bounds check is done. With width 4, (2,3) gives 14.
        int index = (x + y * gridWidthNum);
        return index;
    }

    public int GetTieldIndexWithNum(Vector2 num)
    {
        // The components are truncated toward zero.
        return GetTieldIndexWithNum((int)num.x, (int)num.y);
    }
    #endregion
    #region save file
    public void SaveToBase64()
    {
        // Saves the first ByteDatas through its conversion to byte[].
        base64 = Convert.ToBase64String((byte[])GetByteDatas());
    }

    public void SaveBytesToFile(string path)
    {
        // The path is taken relative to Application.dataPath.
        string fullpath = Application.dataPath + "/" + path;
        File.WriteAllBytes(fullpath, (byte[])GetByteDatas());
    }
    #endregion

    #region validator
    public bool validIndex(int index)
    {
        // The check is against the length of the first ByteDatas.
        if (index < 0 || index >= GetByteDatas().Length)
            return false;
        return true;
    }

    #endregion
}
