using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The characters in StarCheck.PopedType order: balloon prefab names and star sprites.</summary>
        static readonly string[] Characters = { "Calamity", "Cindy", "Fiona", "Harry", "Hector", "Paulie", "Tilly", "Tommy", "Wheelie" };

        /// <summary>
        /// Level "BalloonPop": balloons rise from below the screen, a tap pops one and fills a star
        /// slot at the left edge; ten pops send the Calamity flyer from the right; triggers above,
        /// left of and below the screen remove what leaves it; the back button at the top right.
        /// </summary>
        static void BalloonPop()
        {
            Kit.OrthoCamera("Main Camera", 6f);
            Kit.Art(Kit.Obj("Background", null, 0f, 0f, 5f), 16f, 12f);

            GameObject spawner = Kit.Obj("BalloonSpawner", null, 0f, -8f);
            BalloonSpawner balloons = spawner.AddComponent<BalloonSpawner>();
            balloons.Balloons = new GameObject[Characters.Length];
            for (int i = 0; i < Characters.Length; i++)
                balloons.Balloons[i] = BalloonPrefab(Characters[i] + "BalloonPrefab");
            balloons.SpawnTime = 1.5f;
            balloons.Applaus = Kit.Clip("Applause", 3f);

            GameObject calamitySpawner = Kit.Obj("CalamitySpawner", null, 10f, 3f);
            Kit.Sound(calamitySpawner, "CalamityArrives", 2f);
            calamitySpawner.AddComponent<BalloonSpawner>().Calamity = CalamityPrefab();

            GameObject stars = Kit.Obj("StarCheck", null, 0f, 0f, 1f);
            Kit.Art(stars, 1.2f, 12f);
            StarCheck check = stars.AddComponent<StarCheck>();
            check.ChildeList = new GameObject[10];
            for (int i = 0; i < check.ChildeList.Length; i++)
            {
                check.ChildeList[i] = Kit.Obj("Star" + i, stars.transform, 0f, 4.95f - i * 1.1f, -0.1f);
                Kit.Art(check.ChildeList[i], 1f, 1f);
                check.ChildeList[i].SetActive(false);
            }
            check.SpriteList = new Sprite[Characters.Length];
            for (int i = 0; i < Characters.Length; i++)
                check.SpriteList[i] = BlankSprite(Characters[i] + "Star", 1f, 1f);
            GameObject particles = Kit.Obj("StarParticles");
            particles.AddComponent<ParticleSystem>();
            check.ParticelEffect = particles;

            Destroyer("DestroyerTop", 0f, 10f, 30f, 2f);
            Destroyer("DestroyerLeft", -12f, 0f, 2f, 16f);
            Destroyer("DestroyerBottom", 0f, -12f, 30f, 2f);

            Kit.BackButton(5f);
        }

        static GameObject BalloonPrefab(string name)
        {
            GameObject balloon = Host.CreatePrefab(name);
            Kit.Art(balloon, 2f, 2.6f);
            Kit.Box(balloon, 2f, 2.6f);
            Kit.Sound(balloon, "BalloonPop", 0.5f);
            balloon.AddComponent<BalloonScript>().PoppedSPrites = PopFrames(name);
            return balloon;
        }

        /// <summary>The flyer that CalamitySpawner sends: falls with its own sound and animation when tapped.</summary>
        static GameObject CalamityPrefab()
        {
            GameObject flyer = Host.CreatePrefab("CalamityFlyer");
            GameObject falling = Kit.Obj("FallingSound", flyer.transform);
            Kit.Art(flyer, 3f, 2f);
            Kit.Box(flyer, 3f, 2f);
            Kit.Sound(flyer, "CalamityPop", 0.5f);
            CalamityScript calamity = flyer.AddComponent<CalamityScript>();
            calamity.anim2 = flyer.AddComponent<Animator>();
            calamity.FallingAudio = Kit.Sound(falling, "Falling", 2f);
            calamity.PoppedSPrites = PopFrames("CalamityFlyer");
            return flyer;
        }

        static Sprite[] PopFrames(string name)
        {
            var frames = new Sprite[3];
            for (int i = 0; i < frames.Length; i++)
                frames[i] = BlankSprite(name + "Pop" + i, 2f, 2.6f);
            return frames;
        }

        static Sprite BlankSprite(string name, float width, float height)
        {
            int w = (int)(width * 10f), h = (int)(height * 10f);
            Sprite sprite = Sprite.Create(Kit.Blank(w, h, name), new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 10f);
            sprite.name = name;
            return sprite;
        }

        /// <summary>A trigger off the screen (kinematic, as a trigger that meets still colliders needs a Rigidbody).</summary>
        static void Destroyer(string name, float x, float y, float width, float height)
        {
            GameObject destroyer = Kit.Obj(name, null, x, y);
            Kit.Box(destroyer, width, height).size = new Vector3(width, height, 40f);
            destroyer.collider.isTrigger = true;
            destroyer.AddComponent<Rigidbody>().isKinematic = true;
            destroyer.AddComponent<DestroyerScript>();
        }
    }
}
