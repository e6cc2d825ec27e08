/*
 * Loads the balloon and shape game levels through the test host and plays them with pointer
 * gestures. Along the way it checks the stars, saved counters, logged audio lines and object
 * lifetimes that each game produces. Tap and Drag both turn a scene object into its screen point
 * and pass it to Pointer.Drag, where a zero delta stands for a tap. The constructor clears the
 * static StarCheck.AddStar flag before Program.Setup runs, so that setting is in place before any
 * level loads. Both tests end by going back to level 0 and requiring an empty exception log.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The balloon and shape games, as the example builds their scenes, driven by taps and drags.</summary>
    public class GamesTests : AppTest
    {
        public GamesTests() : base(false)
        {
            StarCheck.AddStar = false;
            Program.Setup();
        }

        /// <summary>
        /// Uses the untyped FindObjectsOfType and casts the result, so the tests read [0] as any
        /// one loaded instance, not a particular one.
        /// </summary>
        static T[] All<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        static void Tap(Component target)
        {
            Pointer.Drag(Pointer.ScreenPoint(target.gameObject), Vector2.zero);
        }

        /// <summary>
        /// The delta is the target's screen point minus the start, so the gesture ends exactly on
        /// the target's screen point.
        /// </summary>
        static void Drag(GameObject piece, GameObject onto)
        {
            Vector2 start = Pointer.ScreenPoint(piece);
            Pointer.Drag(start, Pointer.ScreenPoint(onto) - start);
        }

        [Fact]
        public void BalloonsPopIntoStarsTenSendTheFlyerAndWhatLeavesIsRemoved()
        {
            Host.LoadLevel("BalloonPop");
            Host.Frame();
            // The first balloon found is never tapped: it goes into the tapped set so the loop
            // passes over it, and its start height is kept to check that it has risen by the first
            // pop.
            StarCheck stars = All<StarCheck>()[0];
            BalloonScript skipped = All<BalloonScript>()[0];
            float startY = skipped.transform.position.y;
            var tapped = new System.Collections.Generic.HashSet<BalloonScript> { skipped };
            for (int popped = 1; popped <= 10; popped++)
            {
                BalloonScript balloon;
                // Waits in 0.1 s steps until some balloon not yet tapped has risen above y = -5.
                while ((balloon = All<BalloonScript>().FirstOrDefault(b => !tapped.Contains(b) && b.transform.position.y > -5f)) == null)
                    Program.Wait(0.1f);
                if (popped == 1)
                    Assert.True(skipped.transform.position.y > startY);
                tapped.Add(balloon);
                Tap(balloon);
                // ChildeList is indexed from zero, so the first pop lights star 0 and the tenth
                // lights star 9.
                Assert.True(stars.ChildeList[popped - 1].activeSelf);
                // The saved "Calamity" count equals the pops so far. It is not checked on the
                // tenth pop, because by then it has been reset to 0, as checked below.
                if (popped < 10)
                    Assert.Equal(popped, PlayerPrefs.GetInt("Calamity"));
            }
            // Ten stars: the celebration plays, and CalamitySpawner sends the flyer and resets the count.
            Assert.True(stars.ParticelEffect.particleSystem.isPlaying);
            Assert.Equal(0, PlayerPrefs.GetInt("Calamity"));
            Assert.Contains("audio play CalamityArrives on CalamitySpawner", Host.Messages);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // means the skipped balloon has been destroyed.
            Assert.True(skipped == null);

            // Single() requires exactly one flyer in the scene.
            CalamityScript flyer = All<CalamityScript>().Single();
            Program.Wait(2f);
            Tap(flyer);
            Assert.True(flyer.anim2.GetBool("Triggered"));
            Assert.Contains("audio play Falling on FallingSound", Host.Messages);
            // Tapping the flyer sets the count to 1 and leaves exactly one star lit, so counting
            // starts over from one.
            Assert.Equal(1, PlayerPrefs.GetInt("Calamity"));
            Assert.Equal(1, stars.ChildeList.Count(s => s.activeSelf));
            Program.Wait(3f);
            // Three seconds after the tap, the flyer has been destroyed.
            Assert.True(flyer == null);

            Tap(GameObject.Find("BackButton").transform);
            // The back button loads level 0.
            Assert.Equal(0, Host.LoadedLevel);

            // On a portrait screen the band is too narrow for 3 units between balloons: they still come.
            Screen.width = 768;
            Screen.height = 1024;
            Host.LoadLevel("BalloonPop");
            // The wait runs on a background thread joined with a 10 s limit, so a wait that never
            // returns fails the test instead of blocking the run.
            var spawning = new System.Threading.Thread(() => Program.Wait(2f)) { IsBackground = true };
            spawning.Start();
            Assert.True(spawning.Join(10000));
            Assert.True(All<BalloonScript>().Length >= 2);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ShapesSnapIntoTheirHolesWrongOnesGoBackAndThreeStartANewRound()
        {
            Host.LoadLevel("PutThingInThing");
            Host.Frame();
            ShapeSpawner spawner = All<ShapeSpawner>()[0];
            // The array is cloned so the later checks still see this round's objects after ObjList
            // is refilled. Entries 0-2 are the holes and 3-5 the pieces, which are on layer 31,
            // and piece 3 + i belongs in hole i.
            GameObject[] round = (GameObject[])spawner.ObjList.Clone();
            Assert.Equal(3, round.Skip(3).Count(piece => piece.layer == 31));

            // Piece 3 belongs in hole 0. Dropped on hole 1, it returns to SpawnPosFull[0] and the
            // wrong-shape sound plays.
            Drag(round[3], round[1]);
            Assert.Equal(spawner.SpawnPosFull[0], round[3].transform.position);
            Assert.Contains("audio play WrongShape on MovmentManager", Host.Messages);
            for (int i = 0; i < 3; i++)
            {
                Drag(round[3 + i], round[i]);
                // A correct drop puts the piece at its hole's position one unit lower on z, and
                // CorrectShapes counts up to 3.
                Assert.Equal(round[i].transform.position + new Vector3(0f, 0f, -1f), round[3 + i].transform.position);
                Assert.Equal(i + 1, spawner.CorrectShapes);
            }
            Host.Frame();
            foreach (Transform confetti in spawner.ParticelManager.transform)
                Assert.True(confetti.particleSystem.isPlaying);
            Assert.Contains("audio play one shot Applause on SpawnManager", Host.Messages);

            // A little over three seconds later, the finished round's six objects are destroyed,
            // the counter is back at 0 and ObjList holds six new live objects.
            Program.Wait(3.1f);
            Assert.All(round, go => Assert.True(go == null));
            Assert.Equal(0, spawner.CorrectShapes);
            Assert.Equal(6, spawner.ObjList.Count(go => go != null));

            Tap(GameObject.Find("BackButton").transform);
            Assert.Equal(0, Host.LoadedLevel);
            Assert.Empty(Host.Exceptions);
        }
    }
}
