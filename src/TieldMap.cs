/*
 * Streams a tiled isometric map from the camera view each frame: Update calls UpdateMap, which
 * maps the screen corners through ECamera onto this RectTransform to find the visible tiles and
 * cells. It compares these with the active sets and reports what was added and removed through the
 * virtual OnUpdateTields and OnUpdateBoxs hooks for subclasses to draw. Cell GameObjects are
 * pooled, and boxes are reference-counted in activedBoxs. When anything changes, SortMap reorders
 * siblings in each SortGroup and rescales tracked children by their screen height. Camera panning
 * goes through MoveCamera, either directly or from the decaying velocity in UpdateInertia. Scenery
 * boxes and per-tile values are loaded from binary Resources files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using IO;
using UnityEngine;

/// <summary>
/// The grid geometry lives in tieldsData (tiles) and tieldCells (cells and boxes), and both must be
/// set up before UpdateMap runs.
/// </summary>
public class TieldMap : MonoBehaviour
{
    /// <summary>
    /// Unextended top-left and bottom-right tile numbers from the last UpdateDrawList, used only to
    /// detect a changed view.
    /// </summary>
    private Vector2 luTieldNum;
    private Vector2 rbTieldNum;
    /// <summary>
    /// Top-right and bottom-left cell numbers from the last UpdateCellList, used to detect a
    /// changed view.
    /// </summary>
    private Vector2 ruCellNum;
    private Vector2 lbCellNum;
    private Vector2 lu;
    private Vector2 rb;

    public Vector2 velocity
    {
        get { return _velocity; }
        // The setter clamps to maxVelocity, then damps the vertical share: t = 1 - 0.5·|normalized
        // y|. Example: (0,100) gives t = 0.5, so it becomes (0,50), while (100,0) stays unchanged.
        // A zero vector normalizes to zero, so t = 1.
        set
        {
            _velocity = Vector2.ClampMagnitude(value, maxVelocity);
            var v = _velocity.normalized;
            float w = Mathf.Abs(v.y);
            float t = 1f - 0.5f * w;
            _velocity *= t;
        }
    }

    /// <summary>
    /// Orders one set of objects so that lower map positions come later among their siblings. Boxes
    /// contribute their go, and indexed GameObjects contribute themselves.
    /// </summary>
    public class SortGroup
    {
        private Dictionary<int, GameObject> gameObjects = new Dictionary<int, GameObject>();
        private HashSet<TieldCells.Box> boxs = new HashSet<TieldCells.Box>();

        public GameObject GetGameObject(int index)
        {
            GameObject go;
            gameObjects.TryGetValue(index, out go);
            return go;
        }

        public void AddGameObject(int index, GameObject go)
        {
            // A duplicate index is ignored, so the first GameObject added for an index stays.
            if (!gameObjects.ContainsKey(index))
                gameObjects.Add(index, go);
        }

        public void AddBox(TieldCells.Box box)
        {
            boxs.Add(box);
        }

        public void RemoveGameObject(int index)
        {
            gameObjects.Remove(index);
        }

        public void RemoveBox(TieldCells.Box box)
        {
            boxs.Remove(box);
        }

        /// <summary>
        /// Boxes without a go are skipped. Each pair stores a position key, but the comparer reads
        /// transform.localPosition from both values instead.
        /// </summary>
        public void sort()
        {
            List<KeyValuePair<Vector2, GameObject>> goPoses = new List<KeyValuePair<Vector2, GameObject>>();
            foreach (TieldCells.Box p in boxs)
            {
                if (p.go != null)
                    goPoses.Add(new KeyValuePair<Vector2, GameObject>(p.mapPoint, p.go));
            }
            foreach (KeyValuePair<int, GameObject> p in gameObjects)
            {
                goPoses.Add(new KeyValuePair<Vector2, GameObject>(p.Value.transform.localPosition, p.Value));
            }

            goPoses.Sort(delegate(KeyValuePair<Vector2, GameObject> p1, KeyValuePair<Vector2, GameObject> p2)
            {
                Vector2 pos1 = p1.Value.transform.localPosition;
                Vector2 pos2 = p2.Value.transform.localPosition;

                // Higher y sorts first, and ties sort by smaller x first. Example: (5,10), (0,10)
                // and (0,2) end up as (0,10), (5,10), (0,2).
                if (pos1.y < pos2.y)
                {
                    return 1;
                }
                else if (pos1.y == pos2.y)
                {
                    if (pos1.x < pos2.x)
                        return -1;
                    else if (pos1.x == pos2.x)
                        return 0;
                    else
                        return 1;
                }
                else
                {
                    return -1;
                }
            }
            );

            var goPosesEnumerator = goPoses.GetEnumerator();
            int index = 0;
            // Sibling indexes are handed out 0, 1, 2… in sorted order, so in UI rendering the
            // later, lower objects draw on top of the earlier ones.
            while (goPosesEnumerator.MoveNext())
            {
                GameObject go = goPosesEnumerator.Current.Value;
                if (go != null)
                {
                    Transform tr = go.transform;
                    tr.SetSiblingIndex(index++);
                }
            }
        }
    }

    public void SortMapOnTweenUpdate(Tween tw)
    {
        // Re-sorts layers and scales on every tween step, so objects that move by tween keep their
        // draw order while they move.
        tw.OnUpdate(() =>
        {
            SortMap();
        });
    }

    public void MoveCamera(Vector2 delta)
    {
        // Only the camera holder moves and scales are recomputed at once. Tiles and cells follow
        // on the next UpdateMap, which sees the corner tiles change.
        var pos = cameraMove.transform.localPosition;
        pos.x += delta.x;
        pos.y += delta.y;
        cameraMove.transform.localPosition = pos;
        SortScaleObjects();
    }

    #region Tield info
    public void SetTieldInfo(int tieldindex, int value)
    {
        // Remove before Add makes this an overwrite, unlike LoadTieldInfoFile, which keeps the
        // first value.
        tieldinfos.Remove(tieldindex);
        tieldinfos.Add(tieldindex, value);
    }

    public bool GetTieldInfo(int tieldindex, out int value)
    {
        if (tieldinfos.TryGetValue(tieldindex, out value))
            return true;
        // A missing entry reports -1 together with false.
        value = -1;
        return false;
    }
    #endregion

    #region Sceneries
    public void AddSceneObject(int s, int h, int x, int y, int t)
    {
        Vector2 pos;
        // x and y arrive 1-based and are turned into 0-based tile numbers. The point is the tile
        // centre.
        tieldsData.GetMapPointWithTieldNum(x - 1, y - 1, out pos);
        // Even sizes are shifted right by half a tile width. Example: gridPixleWidth 64 and h 2
        // give an offset of 32 and a box of 128×64, because the height is half the width.
        if (h % 2 == 0)
            pos += new Vector2(tieldsData.halfPixleWidth, 0);
        int wide = h * tieldsData.gridPixleWidth;
        TieldCells.Box box = AddBox(pos, new Vector2(wide, wide * 0.5f));
        box.type = t;
        box.value = s;
    }

    public void LoadSceneriesFile(string filename, int type)
    {
        ByteArray ba = new ByteArray();
        TextAsset ta = Resources.Load<TextAsset>(filename);
        ba.writeBytes(ta.bytes);
        // Each record is 7 bytes: int16 x, int16 y, int16 s, int8 h. Looping while more than 6
        // bytes remain means only complete records are read.
        while (ba.dataSize() > 6)
        {
            int x = ba.readInt16();
            int y = ba.readInt16();
            int s = ba.readInt16();
            int h = ba.readInt8();
            AddSceneObject(s, h, x, y, type);
        }
    }
    #endregion

    public void LoadTieldInfoFile(string filename)
    {
        ByteArray ba = new ByteArray();
        TextAsset ta = Resources.Load<TextAsset>(filename);
        ba.writeBytes(ta.bytes);
        // Existing info is cleared first, so the file replaces all tile values. Each record is 6
        // bytes: int32 index followed by int16 value.
        tieldinfos.Clear();
        while (ba.dataSize() >= 6)
        {
            int index = ba.readInt32();
            int value = ba.readInt16();
            // For a repeated index the first value wins.
            if (tieldinfos.ContainsKey(index))
            {
                continue;
            }
            tieldinfos.Add(index, value);
        }
    }

    public void UpdateTield(Vector2 num)
    {
        int index = tieldsData.GetTieldIndexWithNum(num);
        // Only tiles that are currently active are queued. UpdateMap then reports each one as
        // removed and then added, so the hook rebuilds it.
        if (activedTields.Contains(index))
            updateTieldNums.Add(index);
    }

    public void UpdateTield(int index)
    {
        if (activedTields.Contains(index))
            updateTieldNums.Add(index);
    }

    public int NewSortGroup()
    {
        // Groups are never removed, so a returned index stays valid for the whole life of the map.
        sortGroups.Add(new SortGroup());
        return sortGroups.Count - 1;
    }

    public SortGroup GetSortGroup(int index)
    {
        if (index < 0 || index >= sortGroups.Count)
            return null;
        return sortGroups[index];
    }

    /// 总是以ecamera为相机
    public Vector2 ScreenToMap(Vector2 screenPoint, Camera camera = null)
    {
        if (camera == null)
        {
            camera = ECamera;
        }
        RectTransform rec = transform as RectTransform;
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rec, screenPoint, camera, out pos);
        return pos;
    }

    /// <summary>
    /// Same conversion as ScreenToMap, but through GCamera instead of ECamera.
    /// </summary>
    public Vector2 ScreenToGround(Vector2 screenPoint)
    {
        return ScreenToMap(screenPoint, GCamera);
    }

    public Vector2 WorldToMap(Vector2 worldPoint)
    {
        RectTransform rec = transform as RectTransform;
        return rec.InverseTransformPoint(worldPoint);
    }

    public Vector2 MapToWord(Vector2 mapPoint)
    {
        RectTransform rec = transform as RectTransform;
        return rec.TransformPoint(mapPoint);
    }

    /// <summary>
    /// The x and y are used as given, together with the map's world z, and projected through cam,
    /// which defaults to ECamera.
    /// </summary>
    public Vector2 MapToScreen(Vector2 mapPoint, Camera cam = null)
    {
        if (cam == null)
            cam = ECamera;
        RectTransform rec = transform as RectTransform;
        // 算法使用屏幕局部的z坐标，这样3d坐标和2d屏幕坐标就有意义了。
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(cam, new Vector3(mapPoint.x, mapPoint.y, rec.position.z));
        return pos;
    }

    public void AddSortScaleObject(GameObject go)
    {
        sortGameObjects.Add(go);
    }

    public void RemoveSortScaleObject(GameObject go)
    {
        sortGameObjects.Remove(go);
    }

    public void SortScaleObjects()
    {
        // Only direct children of each registered object are handled, through SortScaleChildrens.
        for (int i = 0; i < sortGameObjects.Count; i++)
        {
            SortScaleChildrens(sortGameObjects[i]);
        }
    }

    /// <summary>
    /// Same body as MapToScreen: the point gets the map's world z and is projected through cam,
    /// which defaults to ECamera.
    /// </summary>
    public Vector2 WorldToScreen(Vector2 mapPoint, Camera cam = null)
    {
        if (cam == null)
            cam = ECamera;
        RectTransform rec = transform as RectTransform;
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(cam, new Vector3(mapPoint.x, mapPoint.y, rec.position.z));
        return pos;
    }

    public void UpdateMapPosition(GameObject go, TieldScaler tieldscaler)
    {
        // Falls back to looking up the component when the caller passes null.
        if (tieldscaler == null)
            tieldscaler = go.GetComponent<TieldScaler>();
        Vector2 mappos = tieldscaler.tieldMapPosition;
        // Projects the stored map position through GCamera to the screen, then back onto the map
        // plane through ECamera. The object ends up where the ground camera would show it.
        Vector2 screenPos = MapToScreen(mappos, GCamera);
        mappos = ScreenToMap(screenPos);
        go.transform.localPosition = mappos;
    }

    public void SortScaleByScreen(GameObject go)
    {
        Vector2 screenLt = new Vector2(0, ECamera.pixelHeight);
        Vector2 screenRb = new Vector2(ECamera.pixelWidth, 0);
        float maxY = screenLt.y;
        float minY = screenRb.y;
        float height = maxY - minY;
        Transform tr = go.transform;
        if (!go.activeInHierarchy)
            return;
        // The screen height is the fraction rate from 0 at the bottom to 1 at the top, and scale =
        // 1 - rate·scaleRate·regularScale. With the defaults 0.43 and 1, the top gives 0.57, the
        // middle 0.785 and the bottom 1. The result is clamped to 0–2.
        Vector2 pos = WorldToScreen(tr.position);
        float curY = pos.y;
        float dif = curY - minY;
        float rate = dif / height;
        float scale = 1f - rate * (scaleRate * regularScale);
        scale = Mathf.Clamp(scale, 0, 2);
        go.transform.localScale = new Vector3(scale, scale, 1);
    }

    public void SortScaleChildrens(GameObject sortGameObject)
    {
        for (int i = 0; i < sortGameObject.transform.childCount; i++)
        {
            Transform tr = sortGameObject.transform.GetChild(i);
            GameObject childgo = tr.gameObject;
            if (!childgo.activeInHierarchy)
                continue;
            // A Tield is checked as the fallback. Assigning it to a TieldScaler variable means
            // Tield derives from TieldScaler. Disabled or missing scalers are skipped.
            TieldScaler child = childgo.GetComponent<TieldScaler>();
            if (!child)
            {
                child = childgo.GetComponent<Tield>();
            }
            if (!child || !child.enabled)
                continue;
            UpdateMapPosition(childgo, child);
            SortScaleByScreen(childgo);
        }
    }

    //返回需要更新对象列表
    private bool UpdateDrawList(out HashSet<int> tieldNums)
    {
        tieldNums = null;
        Vector2 luPoint = ScreenToMap(new Vector2(0, ECamera.pixelHeight));
        Vector2 rbPoint = ScreenToMap(new Vector2(ECamera.pixelWidth, 0));
        Vector2 luNum;
        tieldsData.GetTieldNumWithMapPoint(luPoint, out luNum);
        Vector2 rbNum;
        tieldsData.GetTieldNumWithMapPoint(rbPoint, out rbNum);
        // Only the top-left and bottom-right tiles are compared. Vector2 is a value type, so the
        // stored copies keep the unextended numbers when luNum is extended below.
        bool isChanged = luTieldNum != luNum || rbTieldNum != rbNum;
        if (!isChanged)
            return false;
        luTieldNum = luNum;
        rbTieldNum = rbNum;
        Vector2 ruTieldNum = Vector2.zero;
        tieldsData.GetTieldNumWithMapPoint(ScreenToMap(new Vector2(ECamera.pixelWidth, ECamera.pixelHeight)), out ruTieldNum);
        Vector2 lbTieldNum = Vector2.zero;
        tieldsData.GetTieldNumWithMapPoint(ScreenToMap(Vector2.zero), out lbTieldNum);
        tieldNums = new HashSet<int>();
        // The corners are widened by the public extend vectors. With the defaults, left-top moves
        // x by -1, left-bottom moves y by -1 and right-top moves y by +1.
        luNum.x += (int)luExtend.x;
        lbTieldNum.x += (int)lbExtend.x;
        ruTieldNum.x += (int)ruExtend.x;

        luNum.y += (int)luExtend.y;
        lbTieldNum.y += (int)lbExtend.y;
        ruTieldNum.y += (int)ruExtend.y;
        int extend = 0;
        // On the isometric grid a screen row runs along a tile diagonal. Each step raises both x
        // and realytnum, and extend shifts each lower row one column right. Example: y=5 and x
        // starting at 2 add (2,5),(3,5),(3,6),(4,6)…, because the xt+1 neighbour fills the gap
        // between diagonal steps.
        for (int y = (int)luNum.y; y >= lbTieldNum.y; y--)
        {
            int realytnum = y;
            for (int xt = (int)luNum.x + extend; xt <= ruTieldNum.x + extend; xt++)
            {
                int realxtnum = xt + 1;
                // The same gridWidthNum bounds both axes, because the grid is square. Tiles
                // outside it are dropped.
                if (realytnum >= 0 && realytnum < tieldsData.gridWidthNum)
                {
                    if (xt >= 0 && xt < tieldsData.gridWidthNum)
                        tieldNums.Add(tieldsData.GetTieldIndexWithNum(xt, realytnum));
                    if (realxtnum >= 0 && realxtnum < tieldsData.gridWidthNum)
                        tieldNums.Add(tieldsData.GetTieldIndexWithNum(realxtnum, realytnum));
                }
                realytnum += 1;
            }
            extend += 1;
        }

        return true;
    }

    public void SortLayer()
    {
        foreach (var p in sortGroups)
        {
            p.sort();
        }
    }

    private void UpdateTields(HashSet<int> news)
    {
        // Removed indices are collected before they are deleted, because the HashSet cannot change
        // while it is being enumerated.
        foreach (int p in activedTields)
        {
            if (!news.Contains(p))
            {
                removedTields.Add(p);
            }
        }
        foreach (int p in removedTields)
            activedTields.Remove(p);
        foreach (int p in news)
        {
            if (!activedTields.Contains(p))
            {
                addsTields.Add(p);
                activedTields.Add(p);
            }
        }
        // The hook gets the shared scratch lists, which are cleared right after it returns, so an
        // override must copy anything it keeps.
        OnUpdateTields(addsTields, removedTields);
        addsTields.Clear();
        removedTields.Clear();
    }

    void OnDestroy()
    {
    }

    // Use this for initialization
    void Start()
    {
        // One empty pool queue is created for each style key present at start.
        foreach (var p in styleDict)
        {
            caches.Add(p.Key, new Queue<GameObject>());
        }
        // Starts at (-1,-1), so a first view whose corner cells differ from that counts as
        // changed.
        ruCellNum = new Vector2(-1, -1);
        lbCellNum = new Vector2(-1, -1);
    }

    GameObject GetCacheCellObject()
    {
        GameObject go = null;
        if (cellsCache.Count > 0)
        {
            go = cellsCache.Dequeue();
            go.SetActive(true);
            return go;
        }
        // New cells are parented to the map and carry a TieldCell. Pooled cells are only
        // reactivated.
        go = new GameObject("cell");
        go.transform.SetParent(transform);
        go.AddComponent<TieldCell>();
        return go;
    }

    void CacheCellObject(GameObject go)
    {
        TieldCell cell = go.GetComponent<TieldCell>();
        // The index is reset to -1 and the box list dropped before the cell is parked inactive in
        // the pool.
        cell.index = -1;
        cell.boxs = null;
        go.SetActive(false);
        cellsCache.Enqueue(go);
    }

    public TieldCells.Box AddBox(Vector2 pos, Vector2 size)
    {
        // Registering computes which cells the box covers. Only cells that are already active are
        // updated at once. Any other cell picks up the box through GetBoxListWithIndex when it
        // becomes active.
        TieldCells.Box box = tieldCells.registerBox(pos, size);
        foreach (int index in box.cellIndexs)
        {
            if (activedCells.ContainsKey(index))
                TieldCell.LockBox(activedBoxs, box, newBoxs);
            GameObject go;
            if (activedCells.TryGetValue(index, out go))
            {
                TieldCell cell = go.GetComponent<TieldCell>();
                // Refreshes the live cell's box list so that it includes the new box.
                cell.boxs = tieldCells.GetBoxListWithIndex(index);
            }
        }
        return box;
    }

    private bool UpdateCells(HashSet<int> news)
    {
        bool isChange = false;
        foreach (var p in activedCells)
        {
            if (!news.Contains(p.Key))
            {
                removeCells.Add(p.Key);
            }
        }

        foreach (int p in news)
        {
            if (!activedCells.ContainsKey(p))
            {
                addCells.Add(p);
            }
        }

        // Removals run before additions, so GameObjects freed here are reused from the pool by
        // this same pass.
        foreach (int p in removeCells)
        {
            var go = activedCells [p];
            var cell = go.GetComponent<TieldCell>();
            // The cell releases its hold on its boxes before it is pooled, which lowers their
            // counts in activedBoxs.
            cell.UnlockBoxs(activedBoxs);
            CacheCellObject(go);
            activedCells.Remove(p);
        }

        foreach (int p in addCells)
        {
            GameObject go = GetCacheCellObject();
            Vector2 num;
            Vector2 pos;
            num = tieldCells.GetNumWithIndex(p);
            pos = tieldCells.GetMapPointWithNum(num);
            go.transform.localPosition = pos;
            activedCells.Add(p, go);
            TieldCell cell = go.GetComponent<TieldCell>();
            cell.index = p;
            cell.boxs = tieldCells.GetBoxListWithIndex(p);
            cell.cellHeight = tieldCells.cellHeight;
            cell.cellWidth = tieldCells.cellWidth;
            // Boxes newly locked by this cell are queued as additions.
            addBoxs.AddRange(cell.LockBoxs(activedBoxs));
        }

        // Boxes no longer held by any active cell, with a count below 1, are dropped and reported
        // as removals.
        foreach (var p in activedBoxs)
        {
            if (p.Value < 1)
                removeBoxs.Add(p.Key);
        }
        foreach (var p in removeBoxs)
        {
            activedBoxs.Remove(p);
        }

        if (addBoxs.Count > 0 || removeBoxs.Count > 0)
        {
            OnUpdateBoxs(addBoxs, removeBoxs);
            isChange = true;
        }
        // All four scratch lists are reused across frames and are emptied after the hook has seen
        // them.
        addBoxs.Clear();
        removeBoxs.Clear();
        removeCells.Clear();
        addCells.Clear();
        return isChange;
    }

    /// <summary>
    /// Empty hooks for subclasses to create and destroy visuals. Both lists are reused and cleared
    /// after the call.
    /// </summary>
    protected virtual void OnUpdateBoxs(List<TieldCells.Box> adds, List<TieldCells.Box> removes)
    {
    }

    protected virtual void OnUpdateTields(List<int> adds, List<int> removes)
    {
    }

    private bool UpdateCellList(out HashSet<int> list)
    {
        list = null;
        Vector2 rt = ScreenToMap(new Vector2(ECamera.pixelWidth, ECamera.pixelHeight));
        Vector2 lb = ScreenToMap(Vector2.zero);
        Vector2 ruNum;
        tieldCells.GetCellNumWithMapPoint(rt, out ruNum);
        Vector2 lbNum;
        tieldCells.GetCellNumWithMapPoint(lb, out lbNum);

        // Only the top-right and bottom-left cells are compared. When they match, no cell list is
        // built and false is returned.
        bool isChanged = ruCellNum != ruNum || lbCellNum != lbNum;
        if (!isChanged)
            return false;
        ruCellNum = ruNum;
        lbCellNum = lbNum;
        return tieldCells.GetCellsList(lbNum, ruNum, out list);
    }

    public void SortMap()
    {
        SortLayer();
        SortScaleObjects();
    }

    /// <summary>
    /// The order matters: tiles, then cells, then boxes added since the last frame, then queued
    /// tile refreshes. Any structural change sets isSort, which triggers one SortMap at the end.
    /// </summary>
    public void UpdateMap()
    {
        HashSet<int> linksTields;
        if (enableTields && UpdateDrawList(out linksTields))
        {
            UpdateTields(linksTields);
            isSort = true;
        }

        HashSet<int> cells;
        // Short-circuiting means UpdateCells runs only when the visible cell range changed.
        if (enableCells && UpdateCellList(out cells) && UpdateCells(cells))
        {
            isSort = true;
        }
        if (newBoxs.Count > 0)
        {
            // Boxes locked by AddBox since the last frame are reported as additions only.
            OnUpdateBoxs(newBoxs, emptyBoxList);
            newBoxs.Clear();
            isSort = true;
        }
        if (updateTieldNums.Count > 0)
        {
            // A snapshot is reported first as removals, then as additions, so a listener rebuilds
            // each tile. This step does not set isSort.
            List<int> tmp = updateTieldNums.ToList();
            OnUpdateTields(emptyTieldList, tmp);
            OnUpdateTields(tmp, emptyTieldList);
            updateTieldNums.Clear();
        }
        if (isSort)
        {
            SortMap();
            isSort = false;
        }
    }

    void Update()
    {
        UpdateMap();
    }

    public void UpdateInertia()
    {
        if (!dragging && _velocity != Vector2.zero)
        {
            //dif. frame rate behaves better like that
            Vector2 ds = _velocity * Mathf.Min(Time.unscaledDeltaTime, 0.06f);
            // Each call cuts the velocity by a fifth until both components are at most 0.2, then
            // zeroes it.
            if (Mathf.Abs(_velocity.x) > 0.2f || Mathf.Abs(_velocity.y) > 0.2f)
            {
                //drag factor
                _velocity = _velocity - _velocity / 5;
            }
            else
            {
                _velocity = Vector2.zero;
            }
            // The camera moves against the velocity, so the map content appears to move with it.
            MoveCamera(ds * -1);
        }
    }

    /// <summary>
    /// 数据
    /// </summary>
    /// 
    public TieldsData tieldsData = new TieldsData();

    public TieldCells tieldCells = new TieldCells();
    /// <summary>
    /// Per-tile values keyed by tile index.
    /// </summary>
    private Dictionary<int, int> tieldinfos = new Dictionary<int, int>();
    /// <summary>
    /// Offsets added, in tile units, to the corner tiles in UpdateDrawList to widen the drawn area.
    /// </summary>
    public Vector2 lbExtend = new Vector2(0, -1);
    public Vector2 luExtend = new Vector2(-1, 0);
    public Vector2 ruExtend = new Vector2(0, 1);

    /// <summary>
    /// Tile indices currently reported as visible.
    /// </summary>
    private HashSet<int> activedTields = new HashSet<int>();
    /// <summary>
    /// Active cell GameObjects keyed by cell index.
    /// </summary>
    private Dictionary<int, GameObject> activedCells = new Dictionary<int, GameObject>();
    /// <summary>
    /// Box to hold count. UpdateCells removes a box when its count drops below 1.
    /// </summary>
    private Dictionary<TieldCells.Box, int> activedBoxs = new Dictionary<TieldCells.Box, int>();
    private Queue<GameObject> tieldsCache = new Queue<GameObject>();
    private Dictionary<int, Queue<GameObject>> caches = new Dictionary<int, Queue<GameObject>>();
    private Queue<GameObject> cellsCache = new Queue<GameObject>();
    private Dictionary<int, string> styleDict = new Dictionary<int, string>();
    private List<SortGroup> sortGroups = new List<SortGroup>();
    /// <summary>
    /// Boxes locked by AddBox that have not yet been reported.
    /// </summary>
    private List<TieldCells.Box> newBoxs = new List<TieldCells.Box>();
    /// <summary>
    /// Active tiles waiting for a rebuild, filled by UpdateTield.
    /// </summary>
    private HashSet<int> updateTieldNums = new HashSet<int>();

    /// <summary>
    /// 动态加载配置
    /// </summary>
    /// 
    public GameObject cameraMove = null;
    /// <summary>
    /// ECamera is the default for all screen conversions. GCamera is used for ground projection in
    /// UpdateMapPosition and ScreenToGround.
    /// </summary>
    public Camera ECamera = null;
    public Camera GCamera = null;
    public bool enableCells = false;
    public bool enableTields = false;
    /// <summary>
    /// While set, UpdateInertia does not move the camera.
    /// </summary>
    public bool dragging = false;
    private Vector2 _velocity = Vector2.zero;
    public float maxVelocity = 4000f;

    [Range(0.1f, 5f)]
    public float scaleRate = 0.43f;

    /// <summary>
    /// Multiplies scaleRate in SortScaleByScreen.
    /// </summary>
    public float regularScale = 1f;

    private List<GameObject> sortGameObjects = new List<GameObject>();

    private List<int> removedTields = new List<int>();
    private List<int> addsTields = new List<int>();
    private List<TieldCells.Box> addBoxs = new List<TieldCells.Box>();
    private List<TieldCells.Box> removeBoxs = new List<TieldCells.Box>();
    private List<int> removeCells = new List<int>();
    private List<int> addCells = new List<int>();
    /// <summary>
    /// Set by UpdateMap when anything visible changed, and cleared after SortMap.
    /// </summary>
    bool isSort = false;
    /// <summary>
    /// Empty lists passed as the unused side of the hook calls.
    /// </summary>
    private List<int> emptyTieldList = new List<int>();
    private List<TieldCells.Box> emptyBoxList = new List<TieldCells.Box>();
}
