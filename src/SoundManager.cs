/*
 * Persistent audio singleton that loops a shuffled background playlist, limits overlapping sound
 * effects and switches to looping battle or boss music with one-second fades. Update starts the
 * next playlist track whenever the music source stops. Battle tracks loop, so the playlist stays
 * paused until StopBattleMusic clears the loop and fades back to it. Effect playback counts plays
 * per clip name and per source, and a delayed action releases both counts after the clip's length.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QFramework;
public class SoundManager : MonoBehaviour, IController
{

    public AudioSource MusicSource;
    public AudioSource[] SfxSources;
    public AudioClip[] BGMList;
    public AudioClip[] BattleList;
    public AudioClip[] BossFightList;
    private List<AudioClip> _playList;
    private int _currentTrackIndex;
    private bool _isBattleMusicPlaying = false;
    // 记录每个音效片段的播放数量
    private Dictionary<string, int> ClipCountDict = new Dictionary<string, int>();
    // 记录每个Sfx源目前播放的数量
    private int[] _CurSfxCounts;
    public static SoundManager Instance { get; private set; }
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Saved volumes use a 0–100 scale; with no save data, the source volumes are left as
            // they are.
            var save = this.GetModel<GameCoreModel>().GameSaveData;
            if (save != null)
                SetMusicVolume(save.Settings.MusicVolume);
            if (save != null)
                SetEffectVolume(save.Settings.SfxVolume);
            // The playlist must exist before Update runs, because Update reads _playList.Count.
            SetupPlaylist();
            // 预加载音频片段
            PreloadAudioClips(BGMList);
            PreloadAudioClips(BattleList);
            PreloadAudioClips(BossFightList);
            // Sizes _CurSfxCounts to match SfxSources; PlayEffect indexes both arrays in step.
            InitializeSfxSources();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void PreloadAudioClips(AudioClip[] clips)
    {
        foreach (var clip in clips)
        {
            clip.LoadAudioData();
        }
    }

    public void Update()
    {
        if (!MusicSource.isPlaying && _playList.Count > 0)
        {
            PlayNextTrack();
        }
    }

    public void RandomPlayEffect(AudioClip[] clips)
    {
        if (clips.Length <= 0)
        {
            return;
        }

        var clipIdx = Random.Range(0, clips.Length);
        var clip = clips[clipIdx];
        PlayEffect(clip);
    }

    public void PlayEffect(AudioClip clip)
    {
        if (clip == null) return;
        // At most four copies of one clip name play at once: counts 0 to 3 pass and increment, and
        // a count of 4 is refused.
        if (ClipCountDict.ContainsKey(clip.name) && ClipCountDict[clip.name] > 3) return;
        ClipCountDict[clip.name] = ClipCountDict.ContainsKey(clip.name) ? ClipCountDict[clip.name] + 1 : 1;
        int availableSourceIdx = -1;
        for (int i = 0; i < SfxSources.Length; i++)
        {
            // Picks the first source with fewer than 30 sounds in flight.
            if (_CurSfxCounts[i] < 30)
            {
                availableSourceIdx = i;
                _CurSfxCounts[i]++;
                break;
            }
        }
        if (availableSourceIdx == -1)
            return;
        SfxSources[availableSourceIdx].PlayOneShot(clip);
        // After the clip's length, frees the source slot and the clip count, and removes the entry
        // when the count reaches zero.
        ActionKit.Delay(clip.length, () =>
        {
            _CurSfxCounts[availableSourceIdx]--;
            ClipCountDict[clip.name] -= 1;
            if (ClipCountDict[clip.name] <= 0) ClipCountDict.Remove(clip.name);
        }).Start(this);
    }

    public void SetMusicVolume(float volume)
    {
        // Example: a volume of 75 becomes 0.75.
        MusicSource.volume = volume / 100f;
    }

    public void SetMusic(AudioClip clip)
    {
        // Assigning the clip that is already set does not restart it.
        if (MusicSource.clip == clip)
            return;

        MusicSource.clip = clip;
        MusicSource.Play();
    }

    public void SetEffectVolume(float volume)
    {
        foreach (var source in SfxSources)
        {
            source.volume = volume / 100f;
        }
    }
    private void SetupPlaylist()
    {
        // 复制一份原始列表作为播放列表 并且打乱
        _playList = new List<AudioClip>(BGMList);
        ShufflePlaylist(_playList);
    }

    private void ShufflePlaylist(List<AudioClip> playlist)
    {
        // Forward Fisher–Yates shuffle: each position swaps with a random index from itself to the
        // end, because Random.Range with ints excludes the upper bound.
        for (int i = 0; i < playlist.Count; i++)
        {
            AudioClip temp = playlist[i];
            int swapIndex = Random.Range(i, playlist.Count);
            playlist[i] = playlist[swapIndex];
            playlist[swapIndex] = temp;
        }
    }

    private void PlayNextTrack()
    {

        MusicSource.clip = _playList[_currentTrackIndex];
        MusicSource.Play();
        // Wraps around, e.g. with 3 tracks, index 2 is followed by 0.
        _currentTrackIndex = (_currentTrackIndex + 1) % _playList.Count;
    }

    private void InitializeSfxSources()
    {
        _CurSfxCounts = new int[SfxSources.Length];
    }
    public void PlayBattleMusic()
    {
        // Fades out over 1 second, swaps in a random battle clip set to loop, then fades back in.
        StartCoroutine(PlayNextMusic(() =>
        {
            SetMusic(BattleList[Random.Range(0, BattleList.Length)]);
            MusicSource.loop = true; // 设置为循环播放
            _isBattleMusicPlaying = true;
        }));
    }
    public void PlayBossFightMusic()
    {
        StartCoroutine(PlayNextMusic(() =>
        {
            SetMusic(BossFightList[Random.Range(0, BossFightList.Length)]);
            MusicSource.loop = true; // 设置为循环播放
            _isBattleMusicPlaying = true;
        }));
    }

    IEnumerator FadeMusic(float startVolume, float endVolume, float duration)
    {
        float currentTime = 0;
        // Lerps by elapsed time; the final assignment lands exactly on endVolume even if the last
        // frame overshoots.
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            MusicSource.volume = Mathf.Lerp(startVolume, endVolume, currentTime / duration);
            yield return null;
        }
        MusicSource.volume = endVolume;
    }

    IEnumerator PlayNextMusic(System.Action SwitchMusic)
    {
        yield return StartCoroutine(FadeMusic(MusicSource.volume, 0, 1f));
        SwitchMusic();
        // Fades back to the saved music volume, not to the volume the music had before the fade.
        yield return StartCoroutine(FadeMusic(0, this.GetModel<GameCoreModel>().GameSaveData.Settings.MusicVolume / 100f, 1f));
    }

    public void StopBattleMusic()
    {
        // Only acts after battle or boss music has started; the loop flag is cleared at once, and
        // the playlist resumes at its current index after the fade.
        if (_isBattleMusicPlaying)
        {
            MusicSource.loop = false; // 取消循环
            _isBattleMusicPlaying = false;
            StartCoroutine(PlayNextMusic(() =>
            {
                PlayNextTrack(); //回到原来播放的音乐中
            }));
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
