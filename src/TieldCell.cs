/*
 * Scene-side grid cell that holds the boxes registered in it. LockBoxs and UnlockBoxs keep a
 * shared reference count per box, so callers learn which boxes were newly added. Gizmo drawing
 * outlines the cell in blue and its boxes in red, scaled by the parent transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class TieldCell : MonoBehaviour {
    public List<TieldCells.Box> boxs = null;
    public int index;
    /// <summary>
    /// Returns only the boxes this call added to the dictionary; boxes already present just gain a
    /// reference.
    /// </summary>
    public List<TieldCells.Box> LockBoxs(Dictionary<TieldCells.Box, int> boxLocks) {
        List<TieldCells.Box> news = new List<TieldCells.Box>();
        if (boxs == null)
            return news;
        foreach (var box in boxs) {
            LockBox(boxLocks, box, news);
        }
        return news;
    }
    public void UnlockBoxs(Dictionary<TieldCells.Box, int> boxLocks) {
        if (boxs == null)
            return;
        foreach (var box in boxs)
            UnlockBox(boxLocks, box);
    }
    public static void LockBox(Dictionary<TieldCells.Box, int> boxLocks, TieldCells.Box box, List<TieldCells.Box> news) {
        if (!boxLocks.ContainsKey(box)) {
            boxLocks.Add(box, 1);
            if (news != null)
                news.Add(box);
        } else
            boxLocks[box]++;
    }
    /// <summary>
    /// The entry stays at zero rather than being removed, so a later LockBox increments it instead
    /// of reporting the box as new; a box never locked throws KeyNotFoundException.
    /// </summary>
    public static void UnlockBox(Dictionary<TieldCells.Box, int> boxLocks, TieldCells.Box box) {
        boxLocks[box]--;
    }
    public float cellWidth;
    public float cellHeight;
    /// <summary>
    /// mapPoint is the centre. The outline runs from min to (min.x, max.y) to max to (max.x,
    /// min.y), and TransformVector applies the parent's rotation and scale but not its position.
    /// </summary>
    void DrawRect(Color color, Vector2 mapPoint, Vector2 size) {
        Gizmos.color = color;
        Vector2 newSize = size * 0.5f;
        Vector2 min = mapPoint - newSize;

        Vector2 lt = new Vector2(min.x, min.y + size.y);
        Vector2 rt = min + size;
        Vector2 rb = new Vector2(min.x + size.x, min.y);

        min = gameObject.transform.parent.TransformVector(min);
        lt = gameObject.transform.parent.TransformVector(lt);
        rt = gameObject.transform.parent.TransformVector(rt);
        rb = gameObject.transform.parent.TransformVector(rb);

        Gizmos.DrawLine(min, lt);
        Gizmos.DrawLine(lt, rt);
        Gizmos.DrawLine(rt, rb);
        Gizmos.DrawLine(rb, min);
    }
    /// <summary>
    /// localPosition is taken as the cell's lower-left corner, so half the size is added to get the
    /// centre that DrawRect expects.
    /// </summary>
    void OnDrawGizmos() {
        Vector2 size = new Vector2(cellWidth, cellHeight);
        Vector2 mapPoint = gameObject.transform.localPosition;
        mapPoint += size * 0.5f;
        DrawRect(Color.blue, mapPoint, size);
        if (boxs == null)
            return;
        foreach (var box in boxs) {
            DrawRect(Color.red, box.mapPoint, box.size);
        }
    }
}
