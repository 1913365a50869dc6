/*
 * Supplies the script commands that a StoryManager's Context runs; each command takes the Context
 * and the Command and reads named parameters from it. The commands change the manager's message,
 * name box, log, layers, screen layer, audio sources and layer group. Message, Wait, and Layer or
 * Screen without noblock call context.Yield, and Wait and the two visual commands first set a
 * click or animation wait on the manager. Execution therefore pauses until StoryManager.IsWaiting
 * is false. All other commands, Shake included, return without yielding, so the script carries on
 * in the same frame. Tweens use DOTween, with times in seconds.
 */
using DG.Tweening;
using Norvivel.AnimaScript;
using TenCount.Story;
using UnityEngine;
using UnityEngine.UI;

namespace TenCount.Story
{
    public class StoryModule
    {
        public StoryManager _storyManager;

        public StoryModule(StoryManager storyManager)
        {
            _storyManager = storyManager;
        }

        public void Message(Context context, Command command)
        {
            var text = command.GetParameter<string>(context, "text");
            _storyManager.Message.Output(text);
            _storyManager.LogView.Output(text);
            // Yields without setting a wait flag; execution resumes once the manager's Message no
            // longer reports progress.
            context.Yield();
        }

        /// <summary>
        /// Adds a line break to both the message and the log without yielding, so the following
        /// text continues straight away.
        /// </summary>
        public void R(Context context, Command command)
        {
            _storyManager.Message.Output("\n");
            _storyManager.LogView.Output("\n");
        }

        public void Wait(Context context, Command command)
        {
            _storyManager.WaitClick();
            context.Yield();
        }

        public void Clear(Context context, Command command)
        {
            _storyManager.Message.Clear();
        }

        public void Name(Context context, Command command)
        {
            var name = command.GetParameter<string>(context, "text");
            // An empty text or a close parameter hides the name box and writes a blank line to the
            // log. Otherwise a name "A" logs "\n【A】\n".
            if (name == "" || command.HasParameter("close"))
            {
                _storyManager.NameBox.Hide();
                _storyManager.LogView.Output("\n\n");
            }
            else
            {
                _storyManager.NameBox.Show(name);
                _storyManager.LogView.Output($"\n【{name}】\n");
            }
        }

        public void Text(Context context, Command command)
        {
            if (command.HasParameter("close"))
            {
                _storyManager.Message.Hide();
            }
            if (command.HasParameter("color"))
            {
                _storyManager.Message.SetTextColor(command.GetParameter<string>(context, "color"));
            }
        }

        public void Layer(Context context, Command command)
        {
            var id = command.GetParameter<int>(context, "id");
            // id indexes StoryManager.Layers directly, so an index outside the list throws
            // ArgumentOutOfRangeException.
            var layer = _storyManager.Layers[id];
            var time = command.GetParameter<float>(context, "time", 0.0f);
            var ease = EaseFromString(command.GetParameter<string>(context, "ease", ""));
            // alpha defaults to 1. It is used both for the alpha tween and as the opacity restored
            // after a move.
            var alpha = command.GetParameter<float>(context, "alpha", 1.0f);

            var storage = command.GetParameter<string>(context, "storage", "");
            if (storage != "")
            {
                var image = _storyManager.FileLoader.GetTexture(storage);
                if (image != null)
                {
                    layer.texture = image;
                    // The layer is resized to the texture's pixel size, so a 512x1024 image gives
                    // a sizeDelta of (512, 1024).
                    layer.rectTransform.sizeDelta = new Vector2(image.width, image.height);
                }
            }
            if (command.HasParameter("color"))
            {
                var color = ColorFromString(command.GetParameter<string>(context, "color"));
                layer.DOColor(color, time).SetEase(ease);
            }
            if (command.HasParameter("x"))
            {
                var x = command.GetParameter<float>(context, "x");
                // Moves of under one unit are ignored entirely, so repeating the current x neither
                // hides nor reshows the layer.
                if (Mathf.Abs(layer.rectTransform.anchoredPosition.x - x) >= 1.0f)
                {
                    // The layer is hidden at once before it moves. It shows again at alpha
                    // (default 1) when it arrives, at once for a direct set.
                    layer.DOFade(0, 0);
                    // A time of 0.01 seconds or less is treated as an immediate set.
                    if (time <= 0.01f)
                    {
                        var pos = layer.rectTransform.anchoredPosition;
                        pos.x = x;
                        layer.rectTransform.anchoredPosition = pos;
                        layer.DOFade(alpha, 0);
                    }
                    else
                    {
                        layer.rectTransform.DOAnchorPosX(x, time).SetEase(ease).OnComplete(() => {
                            layer.DOFade(alpha, 0);
                        });
                    }
                }
            }
            if (command.HasParameter("y"))
            {
                var y = command.GetParameter<float>(context, "y");
                // Handled like x: skipped for less than one unit, hidden during the move, and
                // faded back to alpha when it lands.
                if (Mathf.Abs(layer.rectTransform.anchoredPosition.y - y) >= 1.0f)
                {
                    layer.DOFade(0, 0);
                    if (time <= 0.01f)
                    {
                        var pos = layer.rectTransform.anchoredPosition;
                        pos.y = y;
                        layer.rectTransform.anchoredPosition = pos;
                        layer.DOFade(alpha, 0);
                    }
                    else
                    {
                        layer.rectTransform.DOAnchorPosY(y, time).SetEase(ease).OnComplete(() => {
                            layer.DOFade(alpha, 0);
                        });
                    }
                }
            }
            if (command.HasParameter("alpha"))
            {
                layer.DOFade(alpha, time).SetEase(ease);
            }
            if (command.HasParameter("scale"))
            {
                var scale = command.GetParameter<float>(context, "scale");
                layer.rectTransform.DOScale(scale, time).SetEase(ease);
            }
            if (command.HasParameter("rotation"))
            {
                var rotation = command.GetParameter<float>(context, "rotation");
                // Only the z angle is given, so the x and y rotation become 0.
                layer.rectTransform.DORotate(new Vector3(0, 0, rotation), time).SetEase(ease);
            }
            // noblockがなければ、時間待ち
            if (!command.HasParameter("noblock"))
            {
                // The script pauses until no layer or screen tween is running, including tweens
                // started by earlier noblock commands.
                _storyManager.WaitAnimate();
                context.Yield();
            }
        }

        public void Screen(Context context, Command command)
        {
            // Tweens the screen layer's color and alpha the same way Layer does, without any
            // texture, position, scale or rotation changes.
            var layer = _storyManager.ScreenLayer;
            var time = command.GetParameter<float>(context, "time", 0.0f);
            var ease = EaseFromString(command.GetParameter<string>(context, "ease", ""));

            if (command.HasParameter("color"))
            {
                var color = ColorFromString(command.GetParameter<string>(context, "color"));
                layer.DOColor(color, time).SetEase(ease);
            }
            if (command.HasParameter("alpha"))
            {
                var alpha = command.GetParameter<float>(context, "alpha");
                layer.DOFade(alpha, time).SetEase(ease);
            }
            // noblockがなければ、時間待ち
            if (!command.HasParameter("noblock"))
            {
                _storyManager.WaitAnimate();
                context.Yield();
            }
        }

        public void Chara(Context context, Command command)
        {
            // Calls the name parameter with "chara_" in front in the script context, so name
            // "hero" calls "chara_hero".
            context.Call(null, "chara_" + command.GetParameter<string>(context, "name"));
        }

        /// <summary>
        /// volume defaults to the source's current volume, read before any new clip is played. A
        /// new clip goes through StoryManager.PlayAudio, which sets the volume to 0.5. With volume
        /// 1 and time 2, the clip starts at 0.5 and fades to 1 over 2 seconds; with time 0 it is
        /// set to 1 at once.
        /// </summary>
        public void PlayAudio(Context context, Command command, int ch)
        {
            var time = command.GetParameter<float>(context, "time", 0.0f);
            var defaultVolume = _storyManager.AudioSources[ch].volume;
            var volume = command.GetParameter<float>(context, "volume", defaultVolume);
            var path = command.GetParameter<string>(context, "clip", "");
            if (path != "")
            {
                var clip = _storyManager.FileLoader.GetAudio(path);
                _storyManager.PlayAudio(ch, clip);
            }
            if (time == 0.0f)
            {
                _storyManager.AudioSources[ch].volume = volume;
            }
            else
            {
                _storyManager.AudioSources[ch].DOFade(volume, time);
            }
        }

        public void Bgm(Context context, Command command)
        {
            PlayAudio(context, command, 0);
        }

        public void Se(Context context, Command command)
        {
            PlayAudio(context, command, 1);
        }

        public void Voice(Context context, Command command)
        {
            PlayAudio(context, command, 2);
        }

        /// <summary>
        /// Tweens a value from 0 to 1 over time seconds. At about freq steps per second, it moves
        /// the LayerGroup pivot away from the center by up to mag, scaled by (1 - value) so the
        /// shake dies out. With time 1 and freq 10, nextCount runs through 0 to 10, so the pivot
        /// changes 11 times.
        /// </summary>
        public void Shake(Context context, Command command)
        {
            var time = command.GetParameter<float>(context, "time", 0.0f);
            var mag = command.GetParameter<float>(context, "mag", 0.5f);
            var freq = command.GetParameter<float>(context, "freq", 10.0f);
            var prevCount = -1;
            DOVirtual.Float(0f, 1f, time, value => {
                var nextCount = Mathf.FloorToInt(value * freq * time);
                if (nextCount != prevCount)
                {
                    // A random start within a quarter turn, plus value times 16π, turns the
                    // direction through eight full circles over the shake.
                    var rad = Random.Range(0.0f, Mathf.PI / 2) + value * Mathf.PI * 16.0f;
                    // Pivot values are fractions of the rect, so mag 0.5 can move the pivot half
                    // the width and height away from 0.5.
                    var x = Mathf.Cos(rad) * mag * (1.0f - value) + 0.5f;
                    var y = Mathf.Sin(rad) * mag * (1.0f - value) + 0.5f;
                    _storyManager.LayerGroup.GetComponent<RectTransform>().pivot = new Vector2(x, y);
                    prevCount = nextCount;
                }
            }).OnComplete(() => {
                // The pivot returns to the center one step interval plus 0.02 seconds after the
                // tween ends; the true argument makes this delay ignore Time.timeScale.
                DOVirtual.DelayedCall(1 / freq + 0.02f, () => {
                _storyManager.LayerGroup.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                }, true);
            });
        }

        static public Color ColorFromString(string str)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString(str, out color))
            {
                return color;
            }
            // An unparseable string gives red instead of throwing. TryParseHtmlString accepts
            // forms such as "#RRGGBB" and names such as "blue".
            return Color.red;
        }

        static public Ease EaseFromString(string str)
        {
            // An empty string gives Linear. Any other text must match an Ease member name exactly,
            // such as "OutQuad", or Enum.Parse throws ArgumentException.
            return (str != "") ? (Ease)System.Enum.Parse(typeof(Ease), str) : Ease.Linear;
        }
    }
}
