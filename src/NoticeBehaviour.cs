/*
 * Fades a spawned notice out over timeToLive seconds by sampling fadeCurve each frame, then
 * destroys it. NoticeFactory spawns the notice prefab at a given position and rotation.
 */
using UnityEngine;

class NoticeBehaviour : KartMonoBehaviour
{
    public SpriteRenderer background;
    public TextMesh text;
    public AnimationCurve fadeCurve;

    private float timer;
    public float timeToLive = 0.5f;
    void LateUpdate()
    {
        timer += Time.deltaTime;

        // With timeToLive 0.5 and timer 0.25 the ratio is 0.5. Clamping makes it exactly 1 once
        // the time is used up, and the destroy check below relies on that.
        float timeRatio = Mathf.Clamp01(timer / timeToLive);
        float alfa = Mathf.Clamp01(fadeCurve.Evaluate(timeRatio));

        background.color = background.color.ChangeAlpha(alfa);
        text.color = text.color.ChangeAlpha(alfa);

        if (timeRatio == 1)
        {
            Destroy(gameObject);
        }
    }
}

static class NoticeFactory
{
    internal static void CreateNoticeError(Vector3 pos, Quaternion rot)
    {
        GameObject notice = PrefabManager.PrefabEntity.noticeError;
        // A missing prefab is skipped silently, so no notice appears.
        if (notice == null) { return; }

        GameObject.Instantiate(notice, pos, rot);
    }
}
