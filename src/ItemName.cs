/*
 * The hero's item slots, in the order of SaveData.hero.items.
 */
public enum ItemName
{
	None,
	Bo,
	Arrow,
	Stones,
	Grapple,
	Bomb,
	RegenFruit,
	Flute
}
