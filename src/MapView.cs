/*
 * Picks a random background sprite for the battle map when the scene starts. In story mode the
 * chapter chooses the set (0 forest, 1 sand, 2 cave, 3 ice, any other value volcano) and one
 * sprite is drawn from it. Other challenge types draw from all five sets pooled, so every sprite
 * has an equal chance and a set's odds grow with its size.
 */
using QFramework;
using UnityEngine;

public class MapView : MonoBehaviour, IController
{
    public SpriteRenderer MapSpriteRenderer;
    public Sprite[] ForestSprites;
    public Sprite[] SandSprites;
    public Sprite[] CaveSprites;
    public Sprite[] VolcanoSprites;

    public Sprite[] IceSprites;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        var battleModel = this.GetModel<BattleStatsModel>();
        if (battleModel.ChallengeType == ChallengeType.Story)
        {
            if (battleModel.StoryModeInfo.CurrentStoryChapter == 0)
            {
                RandomSelectMap(ForestSprites);
            }
            else if (battleModel.StoryModeInfo.CurrentStoryChapter == 1)
            {
                RandomSelectMap(SandSprites);
            }
            else if (battleModel.StoryModeInfo.CurrentStoryChapter == 2)
            {
                RandomSelectMap(CaveSprites);
            }
            else if (battleModel.StoryModeInfo.CurrentStoryChapter == 3)
            {
                RandomSelectMap(IceSprites);
            }
            else
            {
                RandomSelectMap(VolcanoSprites);
            }
        }
        else
        {
            RandomMapInAllMap();
        }
        

    }

    public void RandomSelectMap(Sprite[] sprites)
    {
        // Needs a non-empty array: the integer Random.Range excludes its upper bound, so the index
        // falls in 0..Length-1.
        int randomIndex = Random.Range(0, sprites.Length);
        MapSpriteRenderer.sprite = sprites[randomIndex];
    }

    public void RandomMapInAllMap()
    {
        // Example: 3 forest, 2 sand, 4 cave, 1 volcano and 2 ice sprites make 12 slots; index 6
        // passes the forest and sand ranges and picks CaveSprites[6 − 3 − 2] = CaveSprites[1].
        int randomIndex = Random.Range(0, ForestSprites.Length + SandSprites.Length + CaveSprites.Length + VolcanoSprites.Length + IceSprites.Length);
        if (randomIndex < ForestSprites.Length)
        {
            MapSpriteRenderer.sprite = ForestSprites[randomIndex];
        }
        else if (randomIndex < ForestSprites.Length + SandSprites.Length)
        {
            MapSpriteRenderer.sprite = SandSprites[randomIndex - ForestSprites.Length];
        }
        else if (randomIndex < ForestSprites.Length + SandSprites.Length + CaveSprites.Length)
        {
            MapSpriteRenderer.sprite = CaveSprites[randomIndex - ForestSprites.Length - SandSprites.Length];
        }
        else if (randomIndex < ForestSprites.Length + SandSprites.Length + CaveSprites.Length + VolcanoSprites.Length)
        {
            MapSpriteRenderer.sprite = VolcanoSprites[randomIndex - ForestSprites.Length - SandSprites.Length - CaveSprites.Length];
        }
        else
        {
            MapSpriteRenderer.sprite = IceSprites[randomIndex - ForestSprites.Length - SandSprites.Length - CaveSprites.Length - VolcanoSprites.Length];
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
