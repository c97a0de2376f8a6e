/// <summary>
/// Empty hero weapon subtype that both pellet chains derive from.
/// </summary>
public abstract class DEItem_HeroWeapon_Biker : DEItem_HeroWeapon { }
