/*
 * Plays battle-end and level-up sounds through the AudioSource on the same GameObject. Awake
 * stores the newest instance for GetInstance, which returns null until one has awoken.
 */
using UnityEngine;

// Hunter使用的战斗音效管理器
public class BattleSEManager : MonoBehaviour
{
    private static BattleSEManager instance;
    public static BattleSEManager GetInstance()
    {
        return instance;
    }

    public AudioClip battleWinAC;
    public AudioClip battleWinBossAC;
    public AudioClip battleLoseAC;
    public AudioClip levelupAC;

    void Awake() => instance = this;

    public void OnBattleEnd(bool isWin, bool isBoss)
    {
        // Only wins tell boss from normal; a loss plays the same clip either way.
        if (isWin)
        {
            if (isBoss) PlaySE(battleWinBossAC);
            else PlaySE(battleWinAC);
        }
        else
        {
            PlaySE(battleLoseAC);
        }
    }
    public void OnLevelUp()
    {
        PlaySE(levelupAC);
    }
    public void PlaySE(AudioClip audioClip)
    {
        GetComponent<AudioSource>().clip = audioClip;
        GetComponent<AudioSource>().Play();
    }

}
