/*
 * Loads the background sprites for the armory, monster and selection screens from a Resources
 * folder by fixed names. Each method returns whatever Resources.Load gives for that path.
 */
using UnityEngine;

public class LoadBackgroundUtil : MonoBehaviour {

    private const string BackgroundsPath = "UI/Textures/Backgrounds/";

    public static Sprite LoadArmoryBackground() { return Resources.Load<Sprite>(BackgroundsPath + "Armory");}
    public static Sprite LoadMonstryBackground() { return Resources.Load<Sprite>(BackgroundsPath + "Monstery"); }
    public static Sprite LoadArmySelectionBackground() { return Resources.Load<Sprite>(BackgroundsPath + "Selection Screen Army"); }
    public static Sprite LoadMonsterSelectionBackground() { return Resources.Load<Sprite>(BackgroundsPath + "Selection Screen Monsters"); }
}
