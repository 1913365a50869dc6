using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class EnginePluginTests
    {
        [Fact]
        public void SpriteStudioAnimationRaisesPlayEndOnceAfterItsPlay()
        {
            Script_SpriteStudio6_Root root = new GameObject("anim").AddComponent<Script_SpriteStudio6_Root>();
            float start = Time.time, end = -1f;
            int ends = 0;
            root.FunctionPlayEnd = (instance, control) => { ends++; end = Time.time; return true; };
            root.AnimationPlay();
            EngineLoop.RunUntilIdle(300);
            for (int i = 0; i < 40; i++) EngineLoop.Frame();
            Assert.Equal(1, ends);
            Assert.InRange(end - start, Script_SpriteStudio6_Root.PlaySeconds - 0.01f, Script_SpriteStudio6_Root.PlaySeconds + 0.1f);
            Object.DestroyImmediate(root.gameObject);
        }

        [Fact]
        public void VideoRaisesLoopPointReachedAfterItsClipLength()
        {
            VideoPlayer player = new GameObject("video").AddComponent<VideoPlayer>();
            player.clip = new VideoClip { length = 0.5 };
            float start = Time.time, end = -1f;
            player.loopPointReached += source => end = Time.time;
            player.Play();
            EngineLoop.RunUntilIdle(300);
            Assert.False(player.isPlaying);
            Assert.InRange(end - start, 0.49f, 0.6f);
            Object.DestroyImmediate(player.gameObject);
        }
    }
}
