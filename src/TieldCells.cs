/*
 * Maps a rectangular map centred on the origin onto a grid of cells and records which boxes touch
 * which cell. Init must run first, then newCellLayer once per layer; registerBox and the lookups
 * return null for a layer not yet created. Coordinates convert from map point to cell num (column
 * and row from the lower left) to flat index and back. Each box gets a global id and is added to
 * the lists of the cells under its corners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TieldCells {
    /// <summary>
    /// Hashing uses id, but Equals is not overridden, so dictionaries, hash sets and List.Remove
    /// still match boxes by reference.
    /// </summary>
    public class Box {
        public int id;
        public Vector2 size;
        public Vector2 mapPoint;
        public Vector2 num;
        public GameObject go;
        public override int GetHashCode() {
            return id;
        }
        public List<int> cellIndexs = new List<int>();
        public int type = 0;
        public int value = 0;
        public Int32 styleInfoId = 0;
    }
    private static int s_boxid = 0;
    /// <summary>
    /// Holds one array per layer with one entry per cell; an entry stays null until a box is
    /// registered in that cell.
    /// </summary>
    private List<List<Box>[]> boxsSets = new List<List<Box>[]>();
    private Dictionary<int, Box> id2boxDict = new Dictionary<int, Box>();
    private int boxid = 0;
    public float totalWidth = 1;
    public float totalHeight = 1;
    public float cellWidth = 1;
    public float cellHeight = 1;
    Vector2 offset;
    /// <summary>
    /// Counts round up, so a 100-wide map with 30-wide cells gets 4 columns. offset is half the map
    /// size and shifts centred map points to start at 0.
    /// </summary>
    public void Init(int width, int height, int cellPixelWidth, int cellPixelHeight) {
        totalWidth = width;
        totalHeight = height;
        cellWidth = cellPixelWidth;
        cellHeight = cellPixelHeight;

        //中点坐标对应格子左下角角落坐标的偏移
        offset = new Vector2(totalWidth, totalHeight) * 0.5f;

        xCellNum = Mathf.CeilToInt(totalWidth / cellWidth);
        yCellNum = Mathf.CeilToInt(totalHeight / cellHeight);
        totalCellNum = xCellNum * yCellNum;
    }

    int xCellNum = 0;
    int yCellNum = 0;
    int totalCellNum = 0;

    public void newCellLayer() {
        List<Box>[] layerBoxs = new List<Box>[totalCellNum];
        boxsSets.Add(layerBoxs);
    }

    /// <summary>
    /// Returns the live list, or null for a missing layer, an out-of-range index or a cell that
    /// never held a box.
    /// </summary>
    public List<Box> GetBoxListWithIndex(int index, int layer = 0) {
        if (layer >= boxsSets.Count)
            return null;
        List<Box>[] layerBoxs = boxsSets[layer];
        if (index < 0 || index >= layerBoxs.Length)
            return null;

        return layerBoxs[index];
    }
    /// <summary>
    /// Merges the lists of the given cells and keeps each box once by id, in first-seen order;
    /// out-of-range indexes are skipped.
    /// </summary>
    public List<Box> GetBoxListWithIndexs(List<int> indexs, int layer = 0) {
        if (layer >= boxsSets.Count)
            return null;
        List<Box>[] layerBoxs = boxsSets[layer];

        List<Box> result = new List<Box>();

        HashSet<int> hashSet = new HashSet<int>();
        foreach (var index in indexs) {
            if (index < 0 || index >= layerBoxs.Length)
                continue;
            List<Box> boxs = GetBoxListWithIndex(index, layer);
            if (boxs != null) {
                foreach (Box box in boxs) {
                    if (hashSet.Contains(box.id))
                        continue;
                    hashSet.Add(box.id);
                    result.Add(box);
                }
            }
        }
        return result;
    }
    public void removeAll() {
        foreach (var boxsArr in boxsSets) {
            foreach (var boxs in boxsArr)
                if (boxs != null)
                    boxs.Clear();
        }
    }
    /// <summary>
    /// Removes the box from the cell lists of that layer only; the box stays in the id dictionary
    /// and keeps its cellIndexs.
    /// </summary>
    public void unregisterBox(int boxid, int layer = 0) {
        if (id2boxDict.ContainsKey(boxid) == false)
            return;
        Box box = id2boxDict[boxid];

        if (layer >= boxsSets.Count)
            return;
        List<Box>[] layerBoxs = boxsSets[layer];

        foreach (var index in box.cellIndexs) {
            List<Box> boxs = layerBoxs[index];
            if (boxs == null) {
                continue;
            }
            boxs.Remove(box);
        }
    }
    public Box registerBox(Vector2 pos, Vector2 size, int layer = 0) {
        if (layer >= boxsSets.Count)
            return null;
        List<Box>[] layerBoxs = boxsSets[layer];

        // The counter is static, so ids are unique across all TieldCells instances.
        int id = s_boxid++;
        HashSet<int> cellIndexs = new HashSet<int>();//四个顶点的格子序号集

        Vector2 newSize = size * 0.5f;

        Vector2 lt = new Vector2(pos.x - newSize.x, pos.y + newSize.y);
        Vector2 lb = new Vector2(pos.x - newSize.x, pos.y - newSize.y);
        Vector2 rt = new Vector2(pos.x + newSize.x, pos.y + newSize.y);
        Vector2 rb = new Vector2(pos.x + newSize.x, pos.y - newSize.y);

        // Only the cells under the four corners are recorded, and the set drops repeats when
        // corners share a cell; cells strictly between the corners are not recorded. Corners
        // outside the map are dropped.
        int index = -1;
        if (GetCellIndexWithMapPoint(lt, out index))
            cellIndexs.Add(index);
        if (GetCellIndexWithMapPoint(lb, out index))
            cellIndexs.Add(index);
        if (GetCellIndexWithMapPoint(rt, out index))
            cellIndexs.Add(index);
        if (GetCellIndexWithMapPoint(rb, out index))
            cellIndexs.Add(index);

        Box box = new Box();
        box.id = id;
        box.mapPoint = pos;
        box.size = size;

        id2boxDict.Add(id, box);

        foreach (int cellIndex in cellIndexs) {
            List<Box> boxs = layerBoxs[cellIndex];
            if (boxs == null) {
                layerBoxs[cellIndex] = new List<Box>();
                boxs = layerBoxs[cellIndex];
            }

            box.cellIndexs.Add(cellIndex);

            boxs.Add(box);
        }
        return box;
    }
    /// <summary>
    /// A coordinate exactly on a cell border belongs to the lower cell. On a 100-wide map with
    /// 30-wide cells, x = -20 becomes 30 and ceil(1) - 1 gives column 0, x = -19 gives column 1,
    /// and x = -50 gives -1 and fails.
    /// </summary>
    public bool GetCellNumWithMapPoint(Vector2 point, out Vector2 cellNum) {//得到 地图坐标 对应的 格子统计数，以左下角的格子为 0,0 从0开始计数
        point += offset;
        cellNum.x = Mathf.CeilToInt(point.x / cellWidth) - 1;
        cellNum.y = Mathf.CeilToInt(point.y / cellHeight) - 1;
        if (cellNum.x < 0 || cellNum.y < 0)
            return false;

        return true;
    }
    /// <summary>
    /// A num outside the grid fails; with 4 columns, num (1, 2) gives 1 + 2 * 4 = 9.
    /// </summary>
    public bool GetCellIndexWithNum(Vector2 num, out int index) {//得到 格子统计数 对应的索引，以左下角的格子为 0 从0开始计数
        index = (int)num.x + (int)num.y * xCellNum;
        if (num.x < 0 || num.y < 0 || num.x >= xCellNum || num.y >= yCellNum)
            return false;

        return true;
    }
    public bool GetCellIndexWithMapPoint(Vector2 point, out int index) {//得到 地图坐标 对应的 格子索引，以左下角的格子为 0 从0开始计数
        index = -1;
        Vector2 num;
        if (!GetCellNumWithMapPoint(point, out num))
            return false;
        if (!GetCellIndexWithNum(num, out index))
            return false;
        return true;
    }
    /// <summary>
    /// With 4 columns of 30-unit cells on a 100-unit map, index 9 is column 1, row 2, whose corner
    /// is (30 - 50, 60 - 50) = (-20, 10).
    /// </summary>
    public Vector2 GetMapPointWithIndex(int index) {//通过格子索引 得到 格子左下角的 地图坐标
        Vector2 num = GetNumWithIndex(index);

        num = GetMapPointWithNum(num);

        return num;
    }
    public Vector2 GetMapPointWithNum(Vector2 num) {//通过格子统计数 得到 格子左下角的 地图坐标
        float x = cellWidth * num.x;
        float y = cellHeight * num.y;
        return new Vector2(x, y) - offset;
    }
    public Vector2 GetNumWithIndex(int index) {//通过格子索引 得到 格子统计数
        int y = index / xCellNum;
        int x = index % xCellNum;
        return new Vector2(x, y);
    }
    /// <summary>
    /// Both bounds are inclusive cell nums, negative rows and columns are skipped, and the result
    /// is always true.
    /// </summary>
    public bool GetCellsList(Vector2 minNum, Vector2 maxNum, out HashSet<int> list) {
        list = new HashSet<int>();
        for (int y = (int)minNum.y; y <= (int)maxNum.y; y++) {
            if (y < 0)
                continue;
            for (int x = (int)minNum.x; x <= (int)maxNum.x; x++) {
                if (x < 0)
                    continue;
                int i = -1;
                if (GetCellIndexWithNum(new Vector2(x, y), out i))
                    list.Add(i);
            }
        }
        return true;
    }
    /// <summary>
    /// min and max are map points. A failed conversion still yields nums, and the loops skip the
    /// negative ones. Every value in the dictionary is 0.
    /// </summary>
    public bool GetCellsDict(Vector2 min, Vector2 max, out Dictionary<int, int> dict) {
        Vector2 maxNum;
        GetCellNumWithMapPoint(max, out maxNum);
        Vector2 minNum;
        GetCellNumWithMapPoint(min, out minNum);
        dict = new Dictionary<int, int>();
        for (int y = (int)minNum.y; y <= (int)maxNum.y; y++) {
            if (y < 0)
                continue;
            for (int x = (int)minNum.x; x <= (int)maxNum.x; x++) {
                if (x < 0)
                    continue;

                int index = -1;
                if (GetCellIndexWithNum(new Vector2(x, y), out index))
                    dict.Add(index, 0);
            }
        }
        return true;
    }
}
