/*
 * The map component (TieldMap.cs) on a scene built as the example builds it: a map object with a
 * RectTransform, two 640 x 480 cameras under cameraMove, Start and Update through SendMessage.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Xunit;

/// <summary>
/// Records what the map reports through its two overridden hooks, so tests can read back what the
/// map added and removed in a given frame and count the cell objects that are currently showing.
/// </summary>
public class TestMap : TieldMap {
    public List<int> tieldAdds = new List<int>();
    public List<int> tieldRemoves = new List<int>();
    public List<TieldCells.Box> boxAdds = new List<TieldCells.Box>();
    public List<TieldCells.Box> boxRemoves = new List<TieldCells.Box>();
    /// <summary>
    /// Appends rather than replaces, so if the map calls a hook more than once in a frame, every
    /// report still lands in the lists.
    /// </summary>
    protected override void OnUpdateTields(List<int> adds, List<int> removes) {
        tieldAdds.AddRange(adds);
        tieldRemoves.AddRange(removes);
    }
    protected override void OnUpdateBoxs(List<TieldCells.Box> adds, List<TieldCells.Box> removes) {
        boxAdds.AddRange(adds);
        boxRemoves.AddRange(removes);
    }
    /// <summary>
    /// Clears the lists before sending Update, so after each call they hold only what that one
    /// frame reported.
    /// </summary>
    public void Frame() {
        tieldAdds.Clear();
        tieldRemoves.Clear();
        boxAdds.Clear();
        boxRemoves.Clear();
        gameObject.SendMessage("Update");
    }
    /// <summary>
    /// Counts only direct children that are active in the hierarchy and carry a TieldCell, so cell
    /// objects that were created but later deactivated are not counted.
    /// </summary>
    public int ActiveCells() {
        int count = 0;
        for (int i = 0; i < transform.childCount; i++) {
            GameObject go = transform.GetChild(i).gameObject;
            if (go.activeInHierarchy && go.GetComponent<TieldCell>())
                count++;
        }
        return count;
    }
}

public class MapTests {
    // 20 x 20 tiles 64 pixels wide, and cells of 128 x 64 (10 x 10) over the same 1280 x 640 map.
    static TestMap NewMap() {
        TestMap map = new GameObject("map", typeof(RectTransform)).AddComponent<TestMap>();
        map.cameraMove = new GameObject("cameraMove");
        map.ECamera = new GameObject("ECamera", typeof(Camera)).GetComponent<Camera>();
        map.GCamera = new GameObject("GCamera", typeof(Camera)).GetComponent<Camera>();
        foreach (Camera cam in new[] { map.ECamera, map.GCamera }) {
            cam.transform.SetParent(map.cameraMove.transform);
            cam.pixelWidth = 640;
            cam.pixelHeight = 480;
        }
        map.enableTields = true;
        map.enableCells = true;
        map.tieldsData.Init(20, 64);
        map.tieldsData.newByteDatas();
        map.tieldsData.newByteDatas();
        // The cell grid covers the same 1280 x 640 area as the 20 tiles of 64 pixels, split into
        // 128 x 64 cells.
        map.tieldCells.Init(1280, 640, 128, 64);
        map.tieldCells.newCellLayer();
        return map;
    }

    static TestMap StartedMap() {
        TestMap map = NewMap();
        // Start runs before the first Frame, so the first Update reports everything already in
        // view as added.
        map.gameObject.SendMessage("Start");
        map.Frame();
        return map;
    }

    [Fact]
    public void Update_ReportsTieldsCellsAndBoxesEnteringAndLeavingTheView() {
        TestMap map = StartedMap();
        // Tield 210 is expected in the first view and tield 0 is not, which anchors the test to
        // the camera's starting position.
        int centre = 210;
        Assert.Contains(centre, map.tieldAdds);
        Assert.DoesNotContain(0, map.tieldAdds);
        // The expected 48 equals 6 columns by 8 rows of 128 x 64 cells, one more each way than the
        // 5 x 7.5 cells that fit exactly in a 640 x 480 view.
        Assert.Equal(48, map.ActiveCells());
        int visible = map.tieldAdds.Count;

        TieldCells.Box box = map.AddBox(new Vector2(0, 0), new Vector2(64, 32));
        // A refresh of one visible tield is expected to come back in the same frame as a removal
        // followed by an add of that same index.
        map.UpdateTield(centre);
        map.Frame();
        Assert.Equal(new[] { box }, map.boxAdds);
        Assert.Equal(new[] { centre }, map.tieldRemoves);
        Assert.Equal(new[] { centre }, map.tieldAdds);

        // A shift of 3000 takes the view well past the 1280-pixel map width, so every tield, the
        // box and every cell are expected to leave.
        map.MoveCamera(new Vector2(3000, 0));
        map.Frame();
        Assert.Equal(visible, map.tieldRemoves.Count);
        Assert.Equal(new[] { box }, map.boxRemoves);
        Assert.Equal(0, map.ActiveCells());

        // The child count is recorded before moving back, so the last assertion can show that
        // returning reactivates the existing cell objects instead of creating new ones.
        int cellObjects = map.transform.childCount;
        map.MoveCamera(new Vector2(-3000, 0));
        map.Frame();
        Assert.Equal(visible, map.tieldAdds.Count);
        Assert.Equal(new[] { box }, map.boxAdds);
        Assert.Equal(48, map.ActiveCells());
        Assert.Equal(cellObjects, map.transform.childCount);
    }

    [Fact]
    public void MoveCamera_VelocityIsClampedAndInertiaMovesTheCamera() {
        TestMap map = NewMap();
        map.MoveCamera(new Vector2(10, 5));
        Assert.Equal(new Vector2(10, 5), (Vector2)map.cameraMove.transform.localPosition);
        // Assigning 5000 is expected to read back as 4000, so the velocity setter clamps the
        // value.
        map.velocity = new Vector2(5000, 0);
        Assert.Equal(new Vector2(4000, 0), map.velocity);
        map.dragging = true;
        // While dragging is set, inertia leaves the camera where it is.
        map.UpdateInertia();
        Assert.Equal(new Vector2(10, 5), (Vector2)map.cameraMove.transform.localPosition);
        map.dragging = false;
        map.UpdateInertia();
        // With dragging cleared, the camera moves against the velocity by velocity times
        // unscaledDeltaTime: x = 10 - 4000 * dt.
        Assert.Equal(10 - 4000 * Time.unscaledDeltaTime, map.cameraMove.transform.localPosition.x, 3);
        // One inertia step is expected to leave 4000 * 0.8 = 3200.
        Assert.Equal(new Vector2(3200, 0), map.velocity);
    }

    [Fact]
    public void Inertia_VerticalVelocityComesToRestAtZero() {
        TestMap map = NewMap();
        map.velocity = new Vector2(0, 100);
        // A vertical value of 100 is expected to be stored as 50, which differs from how
        // horizontal values are handled.
        Assert.Equal(new Vector2(0, 50), map.velocity);
        // The cap of 100 steps stops the loop even if the velocity never reaches exactly zero; the
        // assertion then catches that case.
        for (int i = 0; i < 100 && map.velocity != Vector2.zero; i++)
            map.UpdateInertia();
        Assert.Equal(Vector2.zero, map.velocity);
        Assert.True(map.cameraMove.transform.localPosition.y < -3);
        map.velocity = Vector2.zero;
        Assert.Equal(Vector2.zero, map.velocity);
    }

    [Fact]
    public void Conversions_BetweenScreenMapWorldAndGround() {
        TestMap map = NewMap();
        map.transform.localPosition = new Vector2(100, 50);
        map.transform.localScale = new Vector3(2, 2, 1);
        map.GCamera.transform.localPosition = new Vector2(0, 40);
        // (320, 240) is the centre of the 640 x 480 view. With ECamera at the origin it sits over
        // world (0, 0), which lies at ((0-100)/2, (0-50)/2) = (-50, -25) on the map. The ground
        // conversion uses GCamera, raised by 40, so it gives (-50, (40-50)/2) = (-50, -5).
        Assert.Equal(new Vector2(-50, -25), map.ScreenToMap(new Vector2(320, 240)));
        Assert.Equal(new Vector2(-50, -5), map.ScreenToGround(new Vector2(320, 240)));
        Assert.Equal(new Vector2(0, 0), map.WorldToMap(new Vector2(100, 50)));
        Assert.Equal(new Vector2(120, 30), map.MapToWord(new Vector2(10, -10)));
        // The expected screen points equal the view centre plus the point minus the camera offset:
        // (320+10, 240-10), or 240-10-40 = 190 with GCamera. The map's own offset and scale do not
        // enter these values.
        Assert.Equal(new Vector2(330, 230), map.MapToScreen(new Vector2(10, -10)));
        Assert.Equal(new Vector2(330, 190), map.MapToScreen(new Vector2(10, -10), map.GCamera));
        Assert.Equal(new Vector2(420, 290), map.WorldToScreen(new Vector2(100, 50)));
    }

    [Fact]
    public void SortGroups_SortByYThenXAndOnATweensUpdate() {
        TestMap map = NewMap();
        Assert.Equal(0, map.NewSortGroup());
        Assert.Equal(1, map.NewSortGroup());
        Assert.Null(map.GetSortGroup(2));
        TieldMap.SortGroup group = map.GetSortGroup(1);
        GameObject layer = new GameObject("layer");
        Vector2[] positions = { new Vector2(0, 0), new Vector2(10, 50), new Vector2(-10, 0) };
        for (int i = 0; i < positions.Length; i++) {
            GameObject go = new GameObject("go" + i);
            go.transform.SetParent(layer.transform);
            go.transform.localPosition = positions[i];
            group.AddGameObject(i, go);
        }
        TieldCells.Box box = map.tieldCells.registerBox(new Vector2(0, 20), new Vector2(10, 10));
        box.go = new GameObject("box");
        box.go.transform.SetParent(layer.transform);
        box.go.transform.localPosition = new Vector2(0, 20);
        group.AddBox(box);
        map.SortLayer();
        // Siblings are expected in descending y (50, 20, 0, 0), with the x = -10 object ahead of
        // the x = 0 object when y is equal.
        Assert.Equal("go1 box go2 go0", Order(layer));

        // Advancing the tween one frame is what triggers the re-sort, so the position change and
        // box removal made in between are only picked up at that point.
        Tween tween = new Tween();
        map.SortMapOnTweenUpdate(tween);
        group.GetGameObject(1).transform.localPosition = new Vector2(0, -50);
        group.RemoveBox(box);
        tween.AdvanceFrame();
        // go1, now at y = -50, sorts last among the group's objects. The removed box is expected
        // to end up after them.
        Assert.Equal("go2 go0 go1 box", Order(layer));
    }

    /// <summary>
    /// Lists child names in sibling order, giving a string that one assertion can compare.
    /// </summary>
    static string Order(GameObject parent) {
        return string.Join(" ", Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).gameObject.name));
    }

    [Fact]
    public void SortScaleObjects_PlacesAndScalesTieldScalerChildren() {
        TestMap map = NewMap();
        GameObject units = new GameObject("units");
        units.transform.SetParent(map.transform);
        map.AddSortScaleObject(units);
        TieldScaler[] scalers = new TieldScaler[3];
        for (int i = 0; i < 3; i++) {
            GameObject go = new GameObject("unit" + i);
            go.transform.SetParent(units.transform);
            // Both a plain TieldScaler and a Tield are placed through the same array, so the test
            // checks that both kinds are positioned and scaled.
            scalers[i] = i == 0 ? go.AddComponent<TieldScaler>() : go.AddComponent<Tield>();
            scalers[i].tieldMapPosition = new Vector2(30, -120);
        }
        // The disabled scaler is expected to keep its default position and scale of 1.
        scalers[2].enabled = false;
        map.SortScaleObjects();
        for (int i = 0; i < 2; i++) {
            Assert.Equal(new Vector2(30, -120), (Vector2)scalers[i].transform.localPosition);
            // At map y = -120 the expected scale is 1 - 0.25 * 0.43 = 0.8925, checked to 4 decimal
            // places.
            Assert.Equal(1 - 0.25f * 0.43f, scalers[i].transform.localScale.x, 4);
        }
        Assert.Equal(new Vector2(0, 0), (Vector2)scalers[2].transform.localPosition);
        Assert.Equal(1, scalers[2].transform.localScale.x);
    }

    [Fact]
    public void DataFiles_LoadSceneriesAndTieldInfos() {
        TestMap map = NewMap();
        map.LoadSceneriesFile("sceneries", 2);
        // Passing every index from 0 to 99 gathers all boxes in the 10 x 10 cell grid. Ordering by
        // id makes the comparison with the expected values stable.
        List<TieldCells.Box> boxs = map.tieldCells.GetBoxListWithIndexs(Enumerable.Range(0, 100).ToList()).OrderBy(b => b.id).ToList();
        Assert.Equal(new[] { 3, 4, -5 }, boxs.Select(b => b.value));
        Assert.All(boxs, b => Assert.Equal(2, b.type));
        Assert.Equal(new Vector2(32, 0), boxs[0].mapPoint);
        Assert.Equal(new Vector2(64, 32), boxs[0].size);
        Assert.Equal(new Vector2(32, -48), boxs[1].mapPoint);
        Assert.Equal(new Vector2(128, 64), boxs[1].size);

        map.LoadTieldInfoFile("tieldinfos");
        int value;
        Assert.True(map.GetTieldInfo(0, out value));
        Assert.Equal(7, value);
        Assert.True(map.GetTieldInfo(21, out value));
        Assert.Equal(-2, value);
        // 399 is the last index of the 20 x 20 = 400 tiles.
        Assert.True(map.GetTieldInfo(399, out value));
        Assert.Equal(300, value);
        map.SetTieldInfo(21, 5);
        Assert.True(map.GetTieldInfo(21, out value));
        Assert.Equal(5, value);
        // An index with no stored info returns false and sets the out value to -1.
        Assert.False(map.GetTieldInfo(22, out value));
        Assert.Equal(-1, value);
    }

    [Fact]
    public void SceneryLoadedWhileVisible_IsReportedAndReleased() {
        TestMap map = StartedMap();
        // Boxes loaded while the map is already running are expected to be reported on the next
        // frame, without calling Start again.
        map.LoadSceneriesFile("sceneries", 1);
        map.Frame();
        // Only the boxes valued 3 and 4 are expected in this report. Sorting the values makes the
        // check independent of the order in which they are reported.
        Assert.Equal(new[] { 3, 4 }, map.boxAdds.Select(b => b.value).OrderBy(v => v));
        map.MoveCamera(new Vector2(3000, 0));
        map.Frame();
        Assert.Equal(new[] { 3, 4 }, map.boxRemoves.Select(b => b.value).OrderBy(v => v));
    }
}
