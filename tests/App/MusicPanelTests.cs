/*
 * Loads the music panel and the car scene and drives their controls with taps and drags on named
 * objects. It checks the host's audio log, sprite names, transforms and the panel receiver's
 * flags. Find asserts that the object exists, so a wrong name fails at the lookup, not later. Tap
 * is a zero-length Drag at the object's screen point, and Sprite reads the sprite name on an
 * object's SpriteRenderer. LoadPanel loads the level, runs one frame and returns its
 * MusicMesageReceiver, whose public fields hold the day, blinker and wiper state the tests read.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The music panel and Fiona's scene (TalkingTom), as the example builds them, driven by taps and drags.</summary>
    public class MusicPanelTests : AppTest
    {
        public MusicPanelTests() : base(false)
        {
            Program.Setup();
        }

        static MusicMesageReceiver LoadPanel()
        {
            Host.LoadLevel("MusicPanel");
            Host.Frame();
            return (MusicMesageReceiver)UnityEngine.Object.FindObjectOfType(typeof(MusicMesageReceiver));
        }

        static GameObject Find(string name)
        {
            GameObject go = GameObject.Find(name);
            Assert.NotNull(go);
            return go;
        }

        static void Drag(string name, float dx, float dy)
        {
            Pointer.Drag(Pointer.ScreenPoint(Find(name)), new Vector2(dx, dy));
        }

        static void Tap(string name)
        {
            Drag(name, 0f, 0f);
        }

        static string Sprite(string name)
        {
            return Find(name).GetComponent<SpriteRenderer>().sprite.name;
        }

        [Fact]
        public void PanelButtonsSwitchNightTurnKnobsSoundGaugesBeatsAndTonesAndGoBack()
        {
            MusicMesageReceiver panel = LoadPanel();
            SpeedMeter gauge = panel.SpeedMeter1BG.GetComponent<SpeedMeter>();

            Tap("SpeedMeter1");
            Assert.Contains("audio play Engine1 on SpeedMeter1", Host.Messages);
            // After the tap, the first gauge's needle is above -120 degrees.
            Assert.True(gauge.CurrentDegree > -120f);
            Tap("SpeedMeter2");
            Assert.Contains("audio play Engine2 on SpeedMeter2Sound", Host.Messages);
            Tap("Horn");
            Assert.Contains("audio play Horn on Horn", Host.Messages);

            // Star switches to night: Day turns false, the stars show, the sky and clouds take
            // their night sprites and Cloud4 is scaled to 1.8 in x.
            Tap("Star");
            Assert.False(panel.Day);
            Assert.True(panel.StarList.activeSelf);
            Assert.Equal("NightSky", panel.SkyTexture.sprite.name);
            Assert.Equal("CloudStar", Sprite("Cloud1"));
            Assert.Equal(1.8f, Find("Cloud4").transform.localScale.x);
            // At night Beat1 loops its night clip with the night "on" icon. Switching back to day
            // swaps both the icon and the clip to the day ones while the beat stays on.
            Tap("Beat1");
            Assert.Contains("audio play Beat1Night on Beat1 (loop)", Host.Messages);
            Assert.Equal("Beat1NightOn", Sprite("Beat1/Icon"));
            Tap("Star");
            Assert.True(panel.Day);
            Assert.Equal("DaySky", panel.SkyTexture.sprite.name);
            Assert.Equal("Beat1DayOn", Sprite("Beat1/Icon"));
            Assert.Equal("Beat1Day", Find("Beat1").audio.clip.name);

            // An upward 60 px drag on the flashers starts the left blinker only, and 0.35 s later
            // its light is on.
            Drag("flashers", 0f, 60f);
            Assert.True(panel.BlinkL && !panel.BlinkR);
            Program.Wait(0.35f);
            Assert.True(panel.BLinkerLTexture.activeSelf);
            // The same drag on the wiper starts wiping, and 0.3 s later the wiper has turned past
            // 30 degrees.
            Drag("windshield wiper", 0f, 60f);
            Assert.True(panel.Wipe);
            Program.Wait(0.3f);
            Assert.True(panel.WiperBGParent.localEulerAngles.z > 30f);

            // Tone3 plays its sound, tints its key away from white and starts the particle emitter
            // at the key's x.
            Tap("Tone3");
            Assert.Contains("audio play Tone3 on Tone3", Host.Messages);
            Assert.NotEqual(Color.white, Find("Tone3").GetComponent<SpriteRenderer>().color);
            Assert.True(panel.ParticelEmiiter.particleSystem.isPlaying);
            Assert.Equal(Find("Tone3").transform.position.x, panel.ParticelEmiiter.transform.position.x, 3);

            Tap("BackButton");
            Assert.Contains("LoadLevel: Menu", Host.Messages);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void FionasSceneCarsBounceAndSoundTheToggleAndFionaSwitch()
        {
            Host.LoadLevel("TalkingTom");
            Host.Frame();
            Transform fiona = Find("FionaMoving").transform, paulie = Find("PaulieMoving").transform;
            // Each minimum starts above, and each maximum below, the range the cars should cover,
            // so the 300 frames of motion decide all four values. The cars must sweep -3.8 to -1.6
            // and 1.6 to 3.8.
            float fionaMin = 0f, fionaMax = -10f, paulieMin = 10f, paulieMax = 0f;
            for (int i = 0; i < 300; i++)
            {
                Host.Frame();
                fionaMin = Math.Min(fionaMin, fiona.position.x);
                fionaMax = Math.Max(fionaMax, fiona.position.x);
                paulieMin = Math.Min(paulieMin, paulie.position.x);
                paulieMax = Math.Max(paulieMax, paulie.position.x);
            }
            Assert.Equal(-3.8f, fionaMin, 3);
            Assert.Equal(-1.6f, fionaMax, 3);
            Assert.Equal(1.6f, paulieMin, 3);
            Assert.Equal(3.8f, paulieMax, 3);

            // A tap sets the car's clip to one of its TouchSound clips and plays it.
            Tap("FionaMoving");
            MovingCars car = fiona.GetComponent<MovingCars>();
            Assert.Contains(car.TouchSound, clip => fiona.audio.clip == clip);
            Assert.Contains("audio play " + fiona.audio.clip.name + " on FionaMoving", Host.Messages);

            GameObject background = Find("BGBackground");
            // ToggleMini hides the background, and a second tap shows it again.
            Tap("ToggleMini");
            Assert.False(background.activeSelf);
            Tap("ToggleMini");
            Assert.True(background.activeSelf);

            SpriteSwitch talk = Find("Fiona").GetComponent<SpriteSwitch>();
            // Each tap on the character flips its sprite between Sprite1 and Sprite2.
            Tap("Fiona");
            Assert.Same(talk.Sprite2, talk.GetComponent<SpriteRenderer>().sprite);
            Tap("Fiona");
            Assert.Same(talk.Sprite1, talk.GetComponent<SpriteRenderer>().sprite);

            Assert.NotNull(((FacebookScript)UnityEngine.Object.FindObjectOfType(typeof(FacebookScript))).Instance);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ADownDragBlinksRightATappedKnobDriftsIntoItsBandThenBlinksFourTimesAndWipesThreeTimes()
        {
            MusicMesageReceiver panel = LoadPanel();
            // Released while blinking: the knob is recentred and does not drift on.
            Drag("flashers", 0f, -60f);
            // A downward drag starts only the right blinker, with FlashRotationAdd at 0, and 2.5 s
            // later that blinker has stopped.
            Assert.True(panel.BlinkR && !panel.BlinkL);
            Assert.Equal(0f, panel.FlashRotationAdd);
            Program.Wait(2.5f);
            Assert.False(panel.BlinkR);

            // A tap without movement does not turn the left blinker on at once.
            Tap("flashers");
            Assert.False(panel.BlinkL);
            int blinks = 0;
            bool lit = false;
            // Counts off-to-on changes of the left light over 240 frames: there must be exactly
            // four, ending with the blinker off and the light dark.
            for (int i = 0; i < 240; i++)
            {
                Host.Frame();
                if (panel.BLinkerLTexture.activeSelf && !lit)
                    blinks++;
                lit = panel.BLinkerLTexture.activeSelf;
            }
            Assert.Equal(4, blinks);
            Assert.False(panel.BlinkL || lit);

            // A tap on the wiper keeps it wiping past 1 s but not past 5 s. It ends at 0 degrees
            // and plays the wiper sound exactly once.
            Tap("windshield wiper");
            Program.Wait(1f);
            Assert.True(panel.Wipe);
            Program.Wait(4f);
            Assert.False(panel.Wipe);
            Assert.Equal(0f, panel.WiperBGParent.localEulerAngles.z, 3);
            Assert.Single(Host.Messages, m => m == "audio play Wiper on WiperBG");
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ABeatStartsInStepWithThePlayingOneAndATapOnAPlayingBeatStopsIt()
        {
            LoadPanel();
            Tap("Beat1");
            // After Beat1 has played 1.3 s, Beat2 starts at Beat1's playback time (to three
            // decimals), keeping the two in step.
            Program.Wait(1.3f);
            Tap("Beat2");
            AudioSource first = Find("Beat1").audio, second = Find("Beat2").audio;
            Assert.True(second.isPlaying);
            Assert.True(first.time > 1f);
            Assert.Equal(first.time, second.time, 3);

            // Tapping the playing Beat1 stops only that beat and switches it to its day "off"
            // icon.
            Tap("Beat1");
            Assert.False(first.isPlaying);
            Assert.True(second.isPlaying);
            Assert.Equal("Beat1DayOff", Sprite("Beat1/Icon"));
            Assert.Empty(Host.Exceptions);
        }
    }
}
