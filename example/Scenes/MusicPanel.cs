using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Level "MusicPanel": a car's dashboard under the sky. The buttons (SimpelButtons named as
        /// MusicMesageReceiver matches them) send their names to the receiver: "Star" switches day and
        /// night, the "flashers" and "windshield wiper" knobs turn by drag, "SpeedMeter1" (renamed
        /// "SpeedMeter2" by each press) and "Horn" sound, the beats loop in time, the tone keys
        /// play; back at the top right.
        /// </summary>
        static void MusicPanel()
        {
            Camera cam = Kit.OrthoCamera("Main Camera", 5f);

            GameObject receiverObject = Kit.Obj("MusicMesageReceiver");
            MusicMesageReceiver receiver = receiverObject.AddComponent<MusicMesageReceiver>();
            receiver.MainCamera = cam;

            // The sky with its clouds, the night stars (off by day) and the cars ahead.
            GameObject sky = Kit.Obj("Sky", null, 0f, 2.5f, 10f);
            receiver.SkyTexture = Kit.Art(sky, 14f, 5f);
            receiver.DaySky = Kit.BlankSprite("DaySky", 14f, 5f);
            receiver.NigthSky = Kit.BlankSprite("NightSky", 14f, 5f);
            receiver.SkyTexture.sprite = receiver.DaySky;

            receiver.CLoudList = new GameObject[4];
            for (int i = 0; i < receiver.CLoudList.Length; i++)
            {
                GameObject cloud = Kit.Obj("Cloud" + (i + 1), null, -9f + i * 6f, 2.2f + (i % 2) * 1.6f, 9f);
                cloud.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                CloudMovement movement = cloud.AddComponent<CloudMovement>();
                movement.SpeedCloud1 = 1.2f;
                movement.SpeedCloud2 = 0.8f;
                movement.SpeedCloud3 = 1f;
                movement.SpeedCloud4 = 0.6f;
                movement.CloudSprite = Kit.BlankSprite("Cloud", 4f, 2f);
                movement.StarSprite = Kit.BlankSprite("CloudStar", 1f, 1f);
                Kit.Art(cloud, 4f, 2f).sprite = movement.CloudSprite;
                receiver.CLoudList[i] = cloud;
            }

            receiver.StarList = Kit.Obj("NightStars", null, 0f, 3.5f, 9.5f);
            receiver.StarBlinkList = new float[6];
            receiver.StarBlinkSpeed = new float[6];
            for (int i = 0; i < receiver.StarBlinkList.Length; i++)
            {
                GameObject star = Kit.Obj("NightStar" + i, receiver.StarList.transform, -5f + i * 2f, (i % 2) * 0.8f);
                Kit.Art(star, 0.3f, 0.3f).sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
            receiver.StarList.SetActive(false);

            receiver.Carbehind1 = Car("Carbehind1", -2f);
            receiver.Carbehind2 = Car("Carbehind2", 2f);

            // The windshield wipers: two arms that sweep up from their rest at the bottom of the glass.
            receiver.WiperBGParent = WiperArm("WiperLeft", -4.5f);
            receiver.WiperBGParent2 = WiperArm("WiperRight", 0.5f);

            // The dashboard: blinker lamps, knob backgrounds and the speed gauges.
            Kit.Art(Kit.Obj("Dashboard", null, 0f, -1.2f, 4f), 14f, 3.6f);
            receiver.BLinkerLTexture = Kit.Obj("BlinkerLeft", null, -2.6f, 0.3f, 3f);
            Kit.Art(receiver.BLinkerLTexture, 0.5f, 0.5f);
            receiver.BLinkerLTexture.SetActive(false);
            receiver.BLinkerRTexture = Kit.Obj("BlinkerRight", null, 2.6f, 0.3f, 3f);
            Kit.Art(receiver.BLinkerRTexture, 0.5f, 0.5f);
            receiver.BLinkerRTexture.SetActive(false);

            receiver.FlasherBG = KnobBackground("FlasherBG", -4.2f, "Blinker");
            receiver.WiperBG = KnobBackground("WiperBG", 4.2f, "Wiper");

            receiver.SpeedMeter1BG = Gauge("SpeedGauge1", -1.6f, 0f);
            receiver.SpeedMeter2BG = Gauge("SpeedGauge2", 1.6f, 1.5f);
            receiver.DegreAmount = -240f;

            // The buttons, under a parent at the origin: the knob code reads their local x as world x
            // and takes the knob centre at y -0.2.
            receiver.PanelButtons = Kit.Obj("PanelButtons").transform;
            GameObject starButton = Button("Star", receiver, -5.6f, 4.2f, 1.2f, 1.2f);
            receiver.Star = starButton;
            receiver.StarSprite = Kit.BlankSprite("StarButton", 1.2f, 1.2f);
            receiver.SunSprite = Kit.BlankSprite("SunButton", 1.2f, 1.2f);
            starButton.GetComponent<SpriteRenderer>().sprite = receiver.StarSprite;

            GameObject flashers = Button("flashers", receiver, -4.2f, -0.2f, 1.2f, 1.2f);
            flashers.GetComponent<SimpelButton>().Drag = true;
            flashers.GetComponent<SimpelButton>().MouseUp = true;
            receiver.FlasherParent = flashers.transform;
            GameObject wiper = Button("windshield wiper", receiver, 4.2f, -0.2f, 1.2f, 1.2f);
            wiper.GetComponent<SimpelButton>().Drag = true;
            wiper.GetComponent<SimpelButton>().MouseUp = true;
            receiver.WiperParent = wiper.transform;

            receiver.SpeedMeter1 = Button("SpeedMeter1", receiver, 0f, -0.5f, 1f, 1f);
            receiver.SpeedMeter1.GetComponent<SimpelButton>().SpecialFunction = true;
            Kit.Sound(receiver.SpeedMeter1, "Engine1", 1.5f);
            receiver.SpeedMeter2 = Kit.Obj("SpeedMeter2Sound", receiver.SpeedMeter1.transform);
            Kit.Sound(receiver.SpeedMeter2, "Engine2", 1.5f);
            receiver.Horn = Button("Horn", receiver, 0f, -1.8f, 1.4f, 1f);
            Kit.Sound(receiver.Horn, "Horn", 0.8f);

            for (int i = 1; i <= 4; i++)
                Beat(receiver, i, -4.5f + (i - 1) * 3f);

            // The piano: eight keys, each darkens while it sounds; one emitter bursts over the key.
            GameObject piano = Kit.Obj("Piano", null, 0f, -4.1f, 3f);
            receiver.PianoBG = piano;
            receiver.PianoDaySprite = Kit.BlankSprite("PianoDay", 13f, 1.8f);
            receiver.PianoNigthSprite = Kit.BlankSprite("PianoNight", 13f, 1.8f);
            Kit.Art(piano, 13f, 1.8f).sprite = receiver.PianoDaySprite;
            receiver.ToneHolder = Kit.Obj("ToneHolder", null, 0f, -4.1f, 2f).transform;
            receiver.ToneList = new GameObject[8];
            receiver.ToneDone = new float[8];
            for (int i = 0; i < receiver.ToneList.Length; i++)
            {
                GameObject key = Kit.Obj("Tone" + (i + 1), receiver.ToneHolder, -5.25f + i * 1.5f);
                Kit.Art(key, 1.4f, 1.6f);
                Kit.Box(key, 1.4f, 1.6f);
                Kit.Sound(key, "Tone" + (i + 1), 1f);
                key.AddComponent<SimpelButton>().SendTo = receiverObject;
                key.AddComponent<DarkerScript>().Darker = key;
                receiver.ToneList[i] = key;
            }
            receiver.ParticelEmiiter = Kit.Obj("ToneParticles", null, 0f, -4.1f, 1f);
            receiver.ParticelEmiiter.AddComponent<ParticleSystem>();
            receiver.ParticelEmiiter.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive"));

            Kit.BackButton(4.2f);
        }

        /// <summary>A panel button under PanelButtons: art, collider and a SimpelButton that sends to the receiver.</summary>
        static GameObject Button(string name, MusicMesageReceiver receiver, float x, float y, float width, float height)
        {
            GameObject button = Kit.Obj(name, receiver.PanelButtons, x, y);
            Kit.Art(button, width, height);
            Kit.Box(button, width, height);
            button.AddComponent<SimpelButton>().SendTo = receiver.gameObject;
            return button;
        }

        /// <summary>A beat: a looped day clip and a night clip (ClipChanger), its icon as child 0.</summary>
        static void Beat(MusicMesageReceiver receiver, int number, float x)
        {
            GameObject beat = Button("Beat" + number, receiver, x, -2.6f, 1.4f, 1f);
            AudioSource loop = beat.AddComponent<AudioSource>();
            loop.loop = true;
            loop.playOnAwake = false;
            ClipChanger changer = beat.AddComponent<ClipChanger>();
            changer.ClipList = new[] { Kit.Clip("Beat" + number + "Day", 4f), Kit.Clip("Beat" + number + "Night", 4f) };
            loop.clip = changer.ClipList[0];
            changer.DaySpriteOff = Kit.BlankSprite("Beat" + number + "DayOff", 1f, 0.8f);
            changer.DaySpriteOn = Kit.BlankSprite("Beat" + number + "DayOn", 1f, 0.8f);
            changer.NigthSpriteOff = Kit.BlankSprite("Beat" + number + "NightOff", 1f, 0.8f);
            changer.NigthSpriteOn = Kit.BlankSprite("Beat" + number + "NightOn", 1f, 0.8f);
            GameObject icon = Kit.Obj("Icon", beat.transform, 0f, 0f, -0.1f);
            icon.AddComponent<SpriteRenderer>().sprite = changer.DaySpriteOff;
        }

        /// <summary>A car ahead on the road; its Animator's "Day" bool lights its rear lamps by night.</summary>
        static GameObject Car(string name, float x)
        {
            GameObject car = Kit.Obj(name, null, x, 0.9f, 7f);
            Kit.Art(car, 2f, 1.2f);
            car.AddComponent<Animator>().SetBool("Day", true);
            return car;
        }

        static Transform WiperArm(string name, float x)
        {
            GameObject arm = Kit.Obj(name, null, x, 0.6f, 5f);
            GameObject blade = Kit.Obj("Blade", arm.transform, 1.8f, 0f);
            Kit.Art(blade, 3.6f, 0.15f);
            arm.AddComponent<WiperScript>();
            return arm.transform;
        }

        static Transform KnobBackground(string name, float x, string sound)
        {
            GameObject background = Kit.Obj(name, null, x, -0.2f, 3.5f);
            Kit.Art(background, 1.6f, 1.6f);
            Kit.Sound(background, sound, 0.6f);
            return background.transform;
        }

        /// <summary>A gauge's needle: it sinks back to rest at its own speed; Offset puts its wobble out of step.</summary>
        static GameObject Gauge(string name, float x, float offset)
        {
            GameObject gauge = Kit.Obj(name, null, x, -0.5f, 3.5f);
            GameObject needle = Kit.Obj("Needle", gauge.transform, 0f, 0f, -0.1f);
            Kit.Art(needle, 0.1f, 0.7f);
            SpeedMeter meter = gauge.AddComponent<SpeedMeter>();
            meter.speed = -30f;
            meter.Offset = offset;
            meter.CurrentDegree = -120f;
            return gauge;
        }
    }
}
