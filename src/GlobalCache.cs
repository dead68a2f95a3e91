using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Process-wide caches: master units by unitId and sprites by name.
/// </summary>
public class GlobalCache
{
    public Dictionary<int, Entity.Unit> Units = new Dictionary<int, Entity.Unit>();
    public Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
}
