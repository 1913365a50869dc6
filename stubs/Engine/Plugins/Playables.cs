// Stand-in for UnityEngine.Playables: the types a Timeline clip asset is written with; nothing plays them here.
namespace UnityEngine.Playables
{
    public interface IPlayableBehaviour { }

    public class PlayableBehaviour : IPlayableBehaviour { }

    public struct PlayableGraph { }

    public struct Playable { }

    public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template)
        {
            return new ScriptPlayable<T>();
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable();
        }
    }

    public abstract class PlayableAsset : Object
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}
