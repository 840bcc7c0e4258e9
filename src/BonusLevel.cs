/*
 * Data asset, made from the Levels/BonusLevel menu, holding a name, sprite and stage list.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Levels/BonusLevel")]
public class BonusLevel : ScriptableObject 
{
	public string name;
	public Sprite texture;
	public LevelData[] stages;
}
