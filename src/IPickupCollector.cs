/// <summary>
/// Something that can collect pickups.
/// </summary>
public interface IPickupCollector
{
	PlayerData GetPlayerData();
}
