// The platform-runner scene: a PlatformManager laying segments ahead of a Player that runs on them,
// built in code as the scene file would hold it, then loaded through the engine stand-in.
using UnityEngine;
using static Example.SceneKit;

namespace Example
{
    public static class RunnerScene
    {
        public static void Load(string dataPath)
        {
            Engine.Reset(dataPath);
            Engine.BeginScene();

            GameObject start = Obj("StartPiece", null, Vector3.zero, typeof(MeshRenderer));
            Box(start, Vector3.one, false);
            start.transform.localScale = new Vector3(4, 1, 10);
            Engine.MakePrefab(start);

            var platforms = new GameObject("PlatformManager").AddComponent<PlatformManager>();
            platforms.StartPiecePrefab = start;
            platforms.Segments = new[] { Segment("Segment", 2, 3, 4, 8), Segment("LongSegment", 3, 4, 8, 14) };
            platforms.NumberOfObjects = 5;
            platforms.RecycleOffset = 10;
            platforms.StartPosition = Vector3.zero;
            platforms.MinGap = new Vector3(0, -1.5f, 1);
            platforms.MaxGap = new Vector3(0, -0.5f, 2.5f);

            GameObject body = Obj("Player", null, new Vector3(0, 1, 2), typeof(Rigidbody));
            body.GetComponent<Rigidbody>().useGravity = false;
            Box(body, new Vector3(0.5f, 1, 0.5f), false);
            var player = body.AddComponent<Player>();
            player.moveSpeed = new Vector3(0, 0, 5);
            player.boostOn = Obj("BoostOn", body.transform, Vector3.zero, typeof(ParticleSystem));
            player.boostOn.SetActive(false);
            Obj("Main Camera", body.transform, new Vector3(0, 1, -0.93f), typeof(Camera)).tag = "MainCamera";

            Engine.LoadScene();
        }

        /// <summary>
        /// A segment prefab: a unit box scaled by PlatformManager within the given width and depth.
        /// </summary>
        static GameObject Segment(string name, float minWidth, float maxWidth, float minDepth, float maxDepth)
        {
            GameObject piece = Obj(name, null, Vector3.zero, typeof(MeshRenderer));
            Box(piece, Vector3.one, false);
            var segment = piece.AddComponent<Segment>();
            segment.MinSize = new Vector3(minWidth, 1, minDepth);
            segment.MaxSize = new Vector3(maxWidth, 1, maxDepth);
            segment.MinY = -6;
            segment.MaxY = 2;
            Engine.MakePrefab(piece);
            return piece;
        }
    }
}
