using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The shapes: each hole prefab and its piece carry the name as tag, which DetectionScript matches.</summary>
        static readonly string[] Shapes = { "Circle", "Square", "Triangle", "Star", "Heart", "Rectangle", "Oval", "Diamond", "Pentagon" };

        /// <summary>
        /// Level "PutThingInThing": three holes in the top row, their three pieces in the bottom row;
        /// a piece dragged into its hole snaps in; three matches give particles and applause; back at
        /// the top right.
        /// </summary>
        static void PutThingInThing()
        {
            Camera cam = Kit.OrthoCamera("Main Camera", 5f);
            Kit.Art(Kit.Obj("Background", null, 0f, 0f, 5f), 14f, 10f);

            GameObject movement = Kit.Obj("MovmentManager");
            Kit.Sound(movement, "WrongShape", 0.5f);
            movement.AddComponent<ShapeMovment>().MainCamera = cam;

            GameObject particles = Kit.Obj("ParticleManager", null, 0f, 3f);
            for (int i = 0; i < 3; i++)
                Kit.Obj("Confetti" + i, particles.transform, -4f + i * 4f).AddComponent<ParticleSystem>();

            GameObject manager = Kit.Obj("SpawnManager");
            manager.AddComponent<AudioSource>();
            ShapeSpawner spawner = manager.AddComponent<ShapeSpawner>();
            spawner.MovmentMan = movement;
            spawner.ParticelManager = particles;
            spawner.Applaus = Kit.Clip("Applause", 3f);
            spawner.ShapeSpawnHoles = new GameObject[3];
            spawner.ShapeSpawnFull = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                spawner.ShapeSpawnHoles[i] = Kit.Obj("HoleSpawn" + i, null, -4f + i * 4f, 1.5f);
                spawner.ShapeSpawnFull[i] = Kit.Obj("ShapeSpawn" + i, null, -4f + i * 4f, -2.5f);
            }
            spawner.ShapeHoles = new GameObject[Shapes.Length];
            spawner.ShapeFulls = new GameObject[Shapes.Length];
            for (int i = 0; i < Shapes.Length; i++)
            {
                GameObject hole = Host.CreatePrefab(Shapes[i] + "Hole");
                hole.tag = Shapes[i];
                Kit.Art(hole, 2.4f, 2.4f);
                hole.AddComponent<DetectionScript>();
                spawner.ShapeHoles[i] = hole;

                GameObject piece = Host.CreatePrefab(Shapes[i]);
                piece.tag = Shapes[i];
                Kit.Art(piece, 2f, 2f);
                Kit.Box(piece, 2f, 2f);
                Kit.Sound(piece, "ShapeIn", 0.5f);
                piece.AddComponent<ParticleSystem>();
                piece.AddComponent<ShapeMoverScript>();
                spawner.ShapeFulls[i] = piece;
            }

            Kit.BackButton(4f);
        }
    }
}
