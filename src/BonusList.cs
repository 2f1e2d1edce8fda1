/*
 * Serializable holder for a list of Bonus entries.
 */
using System.Collections.Generic;
using Belmera.Game.Bonuses;
using UnityEngine;
using Belmera.Utils.Singleton;
using Random = System.Random;

[System.Serializable]
public class BonusList
{
    public List<Bonus> bonuses;
}
