/*
 * Plays the engine's part for the map scripts in src/, on the stand-ins in stubs/: builds the
 * scene, sets the map going as a game's setup would and runs frames while the camera is dragged
 * and let go. With the arguments <url> <file> <md5> it downloads that one file instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DG.Tweening;
using UnityEngine;

public class ExampleMap : TieldMap {
    protected override void OnUpdateTields(List<int> adds, List<int> removes) {
        Console.WriteLine("tields +{0} -{1}", adds.Count, removes.Count);
    }
    protected override void OnUpdateBoxs(List<TieldCells.Box> adds, List<TieldCells.Box> removes) {
        Console.WriteLine("boxs +[{0}] -[{1}]", string.Join(" ", adds.Select(b => b.id)), string.Join(" ", removes.Select(b => b.id)));
    }
}

public static class Program {
    public static void Main(string[] args) {
        if (args.Length == 3) {
            Download(args[0], args[1], args[2]);
            return;
        }
        // The scene: cameraMove carries both cameras, the map carries a RectTransform.
        GameObject cameraMove = new GameObject("cameraMove");
        GameObject mapGo = new GameObject("map", typeof(RectTransform));
        ExampleMap map = mapGo.AddComponent<ExampleMap>();
        map.cameraMove = cameraMove;
        map.ECamera = new GameObject("ECamera", typeof(Camera)).GetComponent<Camera>();
        map.GCamera = new GameObject("GCamera", typeof(Camera)).GetComponent<Camera>();
        foreach (Camera cam in new[] { map.ECamera, map.GCamera }) {
            cam.transform.SetParent(cameraMove.transform);
            cam.pixelWidth = 640;
            cam.pixelHeight = 480;
        }
        map.enableTields = true;
        map.enableCells = true;

        // The game's setup: 20 x 20 tiles 64 pixels wide, cells of 128 x 64 over the same map.
        map.tieldsData.Init(20, 64);
        map.tieldsData.newByteDatas();
        map.tieldsData.newByteDatas();
        TieldDataProto.SetTieldType(map.tieldsData, 21, TieldsData.TieldType.forest);
        TieldDataProto.SetTieldLevel(map.tieldsData, 21, 3);
        TieldDataProto.SetTieldVector(map.tieldsData, 21, -2, 1);
        Console.WriteLine("tield 21: {0} level {1} vector {2}", TieldDataProto.GetTieldType(map.tieldsData, 21),
            TieldDataProto.GetTieldLevel(map.tieldsData, 21), TieldDataProto.GetTieldVector(map.tieldsData, 21));
        map.tieldCells.Init(20 * 64, 20 * 32, 128, 64);
        map.tieldCells.newCellLayer();
        map.LoadSceneriesFile("sceneries", 1);
        map.LoadTieldInfoFile("tieldinfos");
        int info;
        map.GetTieldInfo(21, out info);
        Console.WriteLine("tield info 21: {0}", info);

        // Two units in a sort group, each with a Tield that places and scales it.
        GameObject units = new GameObject("units");
        units.transform.SetParent(mapGo.transform);
        map.AddSortScaleObject(units);
        TieldMap.SortGroup group = map.GetSortGroup(map.NewSortGroup());
        for (int i = 0; i < 2; i++) {
            GameObject unit = new GameObject("unit" + i);
            unit.transform.SetParent(units.transform);
            unit.AddComponent<Tield>().tieldMapPosition = new Vector2(40 * i, -100 * i);
            group.AddGameObject(i, unit);
        }

        mapGo.SendMessage("Start");
        for (int frame = 0; frame < 40; frame++) {
            map.dragging = frame < 10;
            if (map.dragging)
                map.MoveCamera(new Vector2(30, 12));
            else if (frame == 10)
                map.velocity = new Vector2(-1500, 600);
            else
                map.UpdateInertia();
            mapGo.SendMessage("Update");
        }
        Console.WriteLine("camera at {0}", cameraMove.transform.localPosition);
        foreach (Transform unit in new[] { units.transform.GetChild(0), units.transform.GetChild(1) })
            Console.WriteLine("{0} at {1} scale {2}", unit.gameObject.name, unit.localPosition, unit.localScale);

        // A tween moves unit0 below unit1; sorting on its update puts unit0 in front.
        Tween tween = new Tween();
        map.SortMapOnTweenUpdate(tween);
        Transform unit0 = group.GetGameObject(0).transform;
        for (int frame = 0; frame < 3; frame++) {
            unit0.localPosition = new Vector2(0, -80f * frame);
            tween.AdvanceFrame();
        }
        Console.WriteLine("sorted: {0} {1}", units.transform.GetChild(0).gameObject.name, units.transform.GetChild(1).gameObject.name);

        for (int i = 0; i < mapGo.transform.childCount; i++) {
            GameObject child = mapGo.transform.GetChild(i).gameObject;
            if (child.activeInHierarchy && child.GetComponent<TieldCell>()) {
                child.SendMessage("OnDrawGizmos");
                break;
            }
        }
    }

    /// <summary>
    /// The downloader tells nobody when it is done, so this waits until the file has stayed the
    /// same, or absent, for a second.
    /// </summary>
    static void Download(string url, string file, string md5) {
        file = Path.GetFullPath(file);
        File.Delete(file);
        WebDownloader downloader = new WebDownloader();
        downloader.AddDwonloadTask(url, file, md5);
        downloader.StartDwonload();
        long last = -2;
        for (int still = 0; still < 10; Thread.Sleep(100)) {
            long size = File.Exists(file) ? new FileInfo(file).Length : -1;
            still = size == last ? still + 1 : 0;
            last = size;
        }
        Console.WriteLine(last < 0 ? "deleted {0}" : "kept {0}", file);
    }
}
