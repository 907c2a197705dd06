/// <summary>
/// Something a PropPurchasable sells.
/// </summary>
public interface IPurchasable
{
	float GetCost();
	string GetDisplayName();
	string GetDescription();
	exSpriteAnimClip GetPurchasableAnim();
	bool GetShouldBotsPurchase();
}
