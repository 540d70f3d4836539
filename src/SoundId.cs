/// <summary>
/// Identifies every playable sound by a fixed integer, and RadioSubtitles maps nine of these ids to
/// phrase tables. EchoesOfTime and BackgroundMusic share value 1, so they compare equal and either
/// name yields the same value. The numbering has gaps, so values cannot be used as a dense array
/// index.
/// </summary>
public enum SoundId
{
    PistolShot = 0,
    EchoesOfTime = 1,
    BackgroundMusic = 1,
    MenuClick = 15,
    MenuHover = 16,
    ZonbeBitePlayer = 22,
    ZonbeHitBarricade = 23,
    HammerAirHit = 24,
    HammerZondbeHit = 25,
    PlayerDie = 26,
    GeneratorCharging = 27,
    Sea = 28,
    Helicopter = 29,
    RifleShot = 30,
    ShipExplosion = 31,
    FenceRepair = 32,
    FenceBreak = 33,
    MinigameAmbience = 34,
    Reload = 35,
    DryFire = 36,
    CrateLanding = 37,
    ItemPickup = 38,
    AirdropAlert = 39,
    FenceCrack = 40,
    FenceRattle = 41,
    ZombieGrowl = 42,
    ZombieHurt = 43,
    ZombieDeath = 44,
    GovSheepLighthouse = 45,
    GovSheepDeath = 46,
    Drop = 47,
    EnemySheepLive = 48,
    EnemySheepLand = 49,
    Final = 50,
    NewSheep = 51,
    Start = 52,
    MagazineImpact = 53,
    CreditsMusic = 54,
    RescueApproachMusic = 55,
    LighthouseEnergyDepleted = 56,
    GrenadePin = 57,
    GrenadeFlight = 58,
    GrenadeBlast = 59,
    CombatMusic = 60
}
