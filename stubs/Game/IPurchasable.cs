// Stand-in for the game's IPurchasable: something a shop pedestal can sell.
public interface IPurchasable
{
    ePurchasableType GetPurchasableType();
    exSpriteAnimClip GetPurchasableAnim();
    string GetDisplayName();
    string GetDescription();
    float GetCost();
}
