using Assets.Scripts.DTOs;

// The library's EpisodeDTO (episodeId, episodeEnemies) with the parts that are the game's own types
public class EpisodeDTO : PouSmashLibrary.Data.Episode.EpisodeDTO
{
    public LevelDTO[] levels { get; set; }
    public BonusLevelDTO bonusLevel { get; set; }

    public EpisodeDTO GetEpisode()
    {
        return this;
    }
}
