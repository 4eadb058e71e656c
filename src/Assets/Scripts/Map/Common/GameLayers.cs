/*
 * Pairs each Unity layer name with its layer index so code can refer to a layer without looking it
 * up by string. Unity has 32 layers, numbered 0 to 31. The first five names here are Unity's
 * built-in layers, and the rest sit in the user range from 8 up. A layer mask is built by
 * shifting, so 1 << LEVEL_0_NUMBER is 1 << 9, or 512. Each name and its number sit side by side,
 * so changing a layer means changing both.
 */
using UnityEngine;

public class LayerConstants
{
    public const string DEFAULT = "Default";
    public const int DEFAULT_NUMBER = 0;
    public const string TRANSPARENTFX = "TransparentFX";
    public const int TRANSPARENTFX_NUMBER = 1;
    public const string IGNORE_RAYCAST = "Ignore Raycast";
    public const int IGNORE_RAYCAST_NUMBER = 2;
    public const string WATER = "Water";
    public const int WATER_NUMBER = 4;
    public const string UI = "UI";
    public const int UI_NUMBER = 5;
    public const string UI1 = "ui1";
    public const int UI1_NUMBER = 8;
    public const string LEVEL_0 = "level 0";
    public const int LEVEL_0_NUMBER = 9;
    public const string LEVEL_1 = "level 1";
    public const int LEVEL_1_NUMBER = 10;
    public const string LEVEL_2 = "level 2";
    public const int LEVEL_2_NUMBER = 11;
    public const string LEVEL_3 = "level 3";
    public const int LEVEL_3_NUMBER = 12;
    public const string LEVEL_4 = "level 4";
    public const int LEVEL_4_NUMBER = 13;
    public const string LEVEL_0_WALLS = "level 0 walls";
    public const int LEVEL_0_WALLS_NUMBER = 14;
    public const string LEVEL_1_WALLS = "level 1 walls";
    public const int LEVEL_1_WALLS_NUMBER = 15;
    public const string LEVEL_2_WALLS = "level 2 walls";
    public const int LEVEL_2_WALLS_NUMBER = 16;
    public const string LEVEL_3_WALLS = "level 3 walls";
    public const int LEVEL_3_WALLS_NUMBER = 17;
    public const string LEVEL_4_WALLS = "level 4 walls";
    public const int LEVEL_4_WALLS_NUMBER = 18;
    public const string HALF_WALL = "half wall";
    public const int HALF_WALL_NUMBER = 19;
    public const string PROJECTILE = "projectile";
    public const int PROJECTILE_NUMBER = 20;
    public const string DIALOGS = "dialogs";
    public const int DIALOGS_NUMBER = 29;
    public const string DEBUG = "debug";
    public const int DEBUG_NUMBER = 30;
    public const string CONSOLE = "console";
    public const int CONSOLE_NUMBER = 31;
}
