/*
 * Editor context-menu tool that compares the sprites of one NGUI atlas with the UISprite
 * components under this object and records the result in usageList. Each command first gathers
 * those sprites, inactive ones included when m_includeInactive is set. It then lists every atlas
 * sprite with its users, only the used ones, only the unused ones, or the gathered sprites whose
 * name the atlas lacks. With m_checkAtlas off, a sprite from any atlas counts toward the atlas
 * entry of the same name. Results are appended to earlier ones unless m_clearOnPopulate is set,
 * and atlas must be assigned before any command runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckAtlasUsage : MonoBehaviour
{
    public UIAtlas atlas;

    public bool m_includeInactive = true;
    public bool m_checkAtlas = true;
    public bool m_clearOnPopulate = true;

    /// <summary>
    /// Snapshot of UISprites refreshed by each command.
    /// </summary>
    UISprite[] sprites;

    /// <summary>
    /// One result row: a sprite name, how many UISprites use it, and those UISprites.
    /// </summary>
    [System.Serializable]
    public class SpriteUsage
    {
        public string spriteName;
        public int count;
        public List<UISprite> sprites;
    }

    public List<SpriteUsage> usageList;
   
    [ContextMenu("Clear")]
    public void ClearSprites()
    {
        usageList = new List<SpriteUsage>();
    }

    /// <summary>
    /// Adds one entry per atlas sprite in atlas order, with count 0 for unused names, by testing
    /// every gathered sprite against every atlas name.
    /// </summary>
    [ContextMenu("Check sprite usage")]
    public void CollectSprites()
    {
        if (m_clearOnPopulate)
            ClearSprites();

        sprites = gameObject.GetComponentsInChildren<UISprite>(m_includeInactive);

        SpriteUsage newUsage;
        foreach (UISpriteData spriteData in atlas.spriteList)
        {
            newUsage = new SpriteUsage()
            {
                spriteName = spriteData.name,
                count = 0,
                sprites = new List<UISprite>(),
            };

            foreach (UISprite sprite in sprites)
            {
                // ReferenceEquals compares object identity, so only a sprite whose atlas is this
                // very object matches.
                if (!m_checkAtlas || object.ReferenceEquals(atlas, sprite.atlas))
                {
                    if (sprite.spriteName == newUsage.spriteName)
                    {
                        newUsage.count++;
                        newUsage.sprites.Add(sprite);
                    }
                }
            }

            usageList.Add(newUsage);
        }
    }

    /// <summary>
    /// Same scan as CollectSprites, but keeps only names used at least once.
    /// </summary>
    [ContextMenu("Collect only used sprites")]
    public void CollectSpritesUsed()
    {
        if (m_clearOnPopulate)
            ClearSprites();

        sprites = gameObject.GetComponentsInChildren<UISprite>(m_includeInactive);

        SpriteUsage newUsage;
        foreach (UISpriteData spriteData in atlas.spriteList)
        {
            newUsage = new SpriteUsage()
            {
                spriteName = spriteData.name,
                count = 0,
                sprites = new List<UISprite>(),
            };

            foreach (UISprite sprite in sprites)
            {
                if (!m_checkAtlas || object.ReferenceEquals(atlas, sprite.atlas))
                {
                    if (sprite.spriteName == newUsage.spriteName)
                    {
                        newUsage.count++;
                        newUsage.sprites.Add(sprite);
                    }
                }
            }

            if (newUsage.count > 0)
                usageList.Add(newUsage);
            else
                newUsage = null;
        }
    }

    /// <summary>
    /// Keeps the atlas names that no gathered sprite uses; these entries carry only the name and a
    /// zero count, and their sprites list is left null.
    /// </summary>
    [ContextMenu("Collect ununsed sprites")]
    public void CollectUnusedSprites()
    {
        if (m_clearOnPopulate)
            ClearSprites();

        sprites = gameObject.GetComponentsInChildren<UISprite>(m_includeInactive);

        SpriteUsage newUsage;
        foreach (UISpriteData spriteData in atlas.spriteList)
        {
            newUsage = new SpriteUsage()
            {
                spriteName = spriteData.name,
                count = 0,
            };

			foreach (UISprite sprite in sprites)
			{
				if (!m_checkAtlas || object.ReferenceEquals(atlas, sprite.atlas))
				{
                    if (sprite.spriteName == newUsage.spriteName)
                    {
                        newUsage.count++;
                    }
                }
            }

            if (newUsage.count == 0)
                usageList.Add(newUsage);
        }
    }

    /// <summary>
    /// Adds one entry for each gathered sprite that uses this atlas but names a sprite the atlas
    /// does not contain.
    /// </summary>
    [ContextMenu("Collect MISSING sprites")]
    public void CollectMissingSprites()
    {
        if (m_clearOnPopulate)
            ClearSprites();

        sprites = gameObject.GetComponentsInChildren<UISprite>(m_includeInactive);

        foreach (UISprite sprite in sprites)
        {
			if (object.ReferenceEquals(atlas, sprite.atlas))
			{
                // Starts true and is cleared by any atlas entry with the same name, so it ends
                // true only for names missing from the atlas.
                bool found = true;
				foreach (UISpriteData spriteData in atlas.spriteList)
				{
					if (!m_checkAtlas || object.ReferenceEquals(atlas, sprite.atlas))
					{
						if (sprite.spriteName == spriteData.name)
						{
							found = false;
						}
					}
				}

                if (found)
                {
                    // A count of -999 marks the row as a missing sprite rather than a usage count.
                    SpriteUsage newUsage = new SpriteUsage()
                    {
                        spriteName = sprite.spriteName,
                        count = -999,
                        sprites = new List<UISprite>()
                        {
                            sprite,
                        },
                    };

                    usageList.Add(newUsage);
                }
            }
        }
    }
}
