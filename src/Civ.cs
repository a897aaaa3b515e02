/*
 * Names the two civilisations; Nordique, value zero, is the enum's default.
 */
namespace HeianMod;
 
public enum Civ
{
    Nordique = 0,
    Heian = 1,
}
