/// <summary>
/// Seven scene phases, from Ready and Normal through answer, stamp and sticker times.
/// </summary>
public enum SceneState
{
    Ready, Normal, Sub, AnswerActiveTime, AnswerTime, StampTime, StickerTime
}
