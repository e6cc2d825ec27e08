using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Level "TalkingTom" (Fiona's scene): Fiona talks (SpriteSwitch swaps her two sprites on a
        /// tap), the cars "FionaMoving" and "PaulieMoving" drive to and fro and sound when tapped,
        /// the toggle at the top left shows or hides the background; back at the top right.
        /// </summary>
        static void TalkingTom()
        {
            Camera cam = Kit.OrthoCamera("Main Camera", 5f);

            GameObject background = Kit.Obj("BGBackground", null, 0f, 0f, 5f);
            Kit.Art(background, 14f, 10f);
            GameObject toggle = Kit.Obj("ToggleMini", null, -5.6f, 4.2f, -1f);
            Kit.Art(toggle, 1.2f, 1.2f);
            Kit.Box(toggle, 1.2f, 1.2f);
            toggle.AddComponent<ToggleMiniScript>().BGBackground = background;

            GameObject fiona = Kit.Obj("Fiona", null, 0f, 1f);
            Kit.Box(fiona, 3f, 4f);
            SpriteSwitch talk = fiona.AddComponent<SpriteSwitch>();
            talk.Sprite1 = Kit.BlankSprite("FionaMouthShut", 3f, 4f);
            talk.Sprite2 = Kit.BlankSprite("FionaMouthOpen", 3f, 4f);
            fiona.AddComponent<SpriteRenderer>().sprite = talk.Sprite1;
            fiona.AddComponent<AnimationController>();

            MovingCar("FionaMoving", -2.7f, cam);
            MovingCar("PaulieMoving", 2.7f, cam).AddComponent<RollingCar>();

            GameObject back = Kit.BackButton(4.2f);
            MenuSelection menu = Kit.Obj("MenuSelection").AddComponent<MenuSelection>();
            menu.MenuButtons = new[] { toggle, back };
            menu.MainCamera = cam;
            Kit.Obj("Facebook").AddComponent<FacebookScript>();
            Kit.Obj("DownloadObb").AddComponent<DownloadObbExample>();
        }

        /// <summary>A car that MovingCars drives by its name between its bounds; a tap plays one of its horn sounds.</summary>
        static GameObject MovingCar(string name, float x, Camera cam)
        {
            GameObject car = Kit.Obj(name, null, x, -3.2f);
            Kit.Art(car, 2f, 1.2f);
            Kit.Box(car, 2f, 1.2f);
            car.AddComponent<AudioSource>().playOnAwake = false;
            MovingCars moving = car.AddComponent<MovingCars>();
            moving.MainCamera = cam;
            moving.TouchSound = new[] { Kit.Clip(name + "Horn", 0.5f), Kit.Clip(name + "Beep", 0.5f), Kit.Clip(name + "Laugh", 1f) };
            return car;
        }
    }
}
