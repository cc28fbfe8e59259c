/*
 * The box grid (TieldCells.cs) and the cell objects that lock its boxes and draw them (TieldCell.cs).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CellsTests {
    // 640 x 320 with cells of 100 x 100: 7 columns and 4 rows, map points centred on the origin.
    static TieldCells NewCells() {
        TieldCells cells = new TieldCells();
        cells.Init(640, 320, 100, 100);
        // Creates layer 0, which is the layer used when registerBox or GetBoxListWithIndex gets no
        // layer argument; layer 1 exists only after a second call.
        cells.newCellLayer();
        return cells;
    }

    [Fact]
    public void TieldCells_RegistersLooksUpAndUnregistersBoxes() {
        TieldCells cells = NewCells();
        // The position is the box's centre, so it covers x from -50 to 50 and y from -25 to 25;
        // columns start at -320 and rows at -160, so that is columns 2 and 3 of row 1, or indexes
        // 1 * 7 + 2 = 9 and 10.
        TieldCells.Box box = cells.registerBox(new Vector2(0, 0), new Vector2(100, 50));
        Assert.Equal(new[] { 9, 10 }, box.cellIndexs.OrderBy(i => i));
        Assert.Same(box, cells.GetBoxListWithIndex(10).Single());
        Assert.Null(cells.GetBoxListWithIndex(11));
        TieldCells.Box other = cells.registerBox(new Vector2(60, 0), new Vector2(10, 10));
        // other (x from 55 to 65) lies in cell 10 alone; box is listed once although it is in both
        // 9 and 10, and 99, past the 28 cells, adds nothing.
        Assert.Equal(new[] { box, other }, cells.GetBoxListWithIndexs(new List<int> { 9, 10, 99 }));

        int index;
        Assert.True(cells.GetCellIndexWithMapPoint(new Vector2(-20, -60), out index));
        Assert.Equal(2, index);
        Assert.Equal(new Vector2(3, 1), cells.GetNumWithIndex(10));
        // Index 10 is column 3 of row 1, and its map point is the cell's lower-left corner: 3 *
        // 100 - 320 = -20 and 1 * 100 - 160 = -60.
        Assert.Equal(new Vector2(-20, -60), cells.GetMapPointWithIndex(10));
        HashSet<int> list;
        // Takes column and row numbers, both ends included; column -1 is off the grid, leaving
        // columns 0 and 1 of rows 1 and 2.
        cells.GetCellsList(new Vector2(-1, 1), new Vector2(1, 2), out list);
        Assert.Equal(new[] { 7, 8, 14, 15 }, list.OrderBy(i => i));
        Dictionary<int, int> dict;
        // Takes map points: x -400 lies left of the grid and -150 falls in column 1 (-220 to
        // -120), while y -100 is in row 0.
        cells.GetCellsDict(new Vector2(-400, -100), new Vector2(-150, -100), out dict);
        Assert.Equal(new[] { 0, 1 }, dict.Keys.OrderBy(i => i));

        cells.unregisterBox(box.id);
        // The emptied cell keeps an empty list rather than null.
        Assert.Empty(cells.GetBoxListWithIndex(9));
        Assert.Same(other, cells.GetBoxListWithIndex(10).Single());
        cells.newCellLayer();
        TieldCells.Box upper = cells.registerBox(new Vector2(0, 0), new Vector2(10, 10), 1);
        Assert.Same(upper, cells.GetBoxListWithIndex(10, 1).Single());
        // Clears every layer, not only layer 0.
        cells.removeAll();
        Assert.Empty(cells.GetBoxListWithIndex(10));
        Assert.Empty(cells.GetBoxListWithIndex(10, 1));
    }

    [Fact]
    public void TieldCells_LayerNotYetCreatedGivesNull() {
        TieldCells cells = NewCells();
        Assert.Null(cells.registerBox(new Vector2(0, 0), new Vector2(10, 10), 1));
        Assert.Null(cells.GetBoxListWithIndex(0, 1));
        Assert.Null(cells.GetBoxListWithIndexs(new List<int> { 0 }, 1));
    }

    [Fact]
    public void TieldCells_NumsPastTheRightOrTopEdgeAreDropped() {
        TieldCells cells = NewCells();
        // x runs from 290 to 390; column 6 reaches 380 because 7 columns span 700 of the 640, so
        // only the part that would be column 7 is dropped.
        TieldCells.Box box = cells.registerBox(new Vector2(340, 0), new Vector2(100, 50));
        Assert.Equal(new[] { 13 }, box.cellIndexs);
        // y runs from 205 to 255; row 3 ends at 240 and row 4 is off the grid.
        box = cells.registerBox(new Vector2(0, 230), new Vector2(100, 50));
        Assert.Equal(new[] { 23, 24 }, box.cellIndexs.OrderBy(i => i));
        HashSet<int> list;
        // Columns 5 to 8 are cut to 5 and 6, and rows 2 to 3 stay, giving 2 * 7 + 5 = 19, 20, 26
        // and 27.
        cells.GetCellsList(new Vector2(5, 2), new Vector2(8, 3), out list);
        Assert.Equal(new[] { 19, 20, 26, 27 }, list.OrderBy(i => i));
        Dictionary<int, int> dict;
        // (250, 100) falls in column 5 of row 2, and the far corner past the grid is cut to the
        // last column and row.
        cells.GetCellsDict(new Vector2(250, 100), new Vector2(900, 900), out dict);
        Assert.Equal(new[] { 19, 20, 26, 27 }, dict.Keys.OrderBy(i => i));
    }

    [Fact]
    public void TieldCell_LocksBoxesByCountAndOutlinesThem() {
        TieldCells cells = NewCells();
        TieldCells.Box box = cells.registerBox(new Vector2(0, 0), new Vector2(100, 50));
        GameObject map = new GameObject("map");
        // A scale of 2 makes the drawn coordinates differ from the map's, which shows that drawing
        // goes through the parent transform.
        map.transform.localScale = new Vector3(2, 2, 1);
        TieldCell[] cellObjects = new TieldCell[2];
        for (int i = 0; i < 2; i++) {
            GameObject go = new GameObject("cell");
            go.transform.SetParent(map.transform);
            cellObjects[i] = go.AddComponent<TieldCell>();
            // The box sits in cells 9 and 10, so both cell objects hold it.
            cellObjects[i].boxs = cells.GetBoxListWithIndex(9 + i);
        }
        Dictionary<TieldCells.Box, int> locks = new Dictionary<TieldCells.Box, int>();
        // The shared dictionary counts locks per box, and only the first lock returns the box.
        Assert.Equal(new[] { box }, cellObjects[0].LockBoxs(locks));
        Assert.Empty(cellObjects[1].LockBoxs(locks));
        Assert.Equal(2, locks[box]);
        cellObjects[0].UnlockBoxs(locks);
        cellObjects[1].UnlockBoxs(locks);
        Assert.Equal(0, locks[box]);
        Assert.Empty(cellObjects[0].LockBoxs(locks));
        Assert.Empty(new TieldCell().LockBoxs(locks));

        TieldCell cell = cellObjects[0];
        // Corner (-20, -60) and height 100 become (-40, -120) and 200 in world space through the
        // scale of 2, as the first line shows.
        cell.transform.localPosition = new Vector2(-20, -60);
        cell.cellWidth = 100;
        cell.cellHeight = 100;
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // The stub's Gizmos prints to Console, so output is captured here and restored in finally,
        // even if drawing throws.
        Console.SetOut(output);
        try {
            cell.gameObject.SendMessage("OnDrawGizmos");
        } finally {
            Console.SetOut(console);
        }
        string[] lines = output.ToString().Split('\n').Where(l => l.StartsWith("DrawLine")).ToArray();
        Assert.Equal(8, lines.Length);
        Assert.Equal("DrawLine RGBA(0, 0, 1, 1) (-40, -120, 0) (-40, 80, 0)", lines[0]);
        // The box's left edge: x -50 and y from -25 to 25, doubled by the map's scale.
        Assert.Equal("DrawLine RGBA(1, 0, 0, 1) (-100, -50, 0) (-100, 50, 0)", lines[4]);
    }
}
