/*
 * Tag and scene names shared by the scripts, compared against GameObject tags and loaded scene
 * names.
 */
using UnityEngine;

public class Constants : MonoBehaviour
{
    public const string PlayerString = "Player";
    public const string DancerString = "Dancer";
    public const string BulletString = "Bullet";
    public const string PlayerUIString = "UI";

    public const string StartSceneString = "Start";
    public const string GameSceneString = "Game";
}
