using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The shared display parts (number display, level-up banner, safe area, image sizing, fade-in list, rect check) on
    // objects built as their prefabs hold them, run frame by frame.
    [Collection("Engine")]
    public class SharedPartsTests
    {
        static GameObject Make(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent);
            return go;
        }

        static void Frames(float seconds)
        {
            for (float t = 0; t < seconds; t += EngineLoop.frameTime) EngineLoop.Frame();
        }

        static NumberController MakeNumber()
        {
            GameObject score = Make("Score");
            score.AddComponent<HorizontalLayoutGroup>();
            Make("Digit", score.transform);
            return score.AddComponent<NumberController>();
        }

        // A ten-digit number is drawn whole; a second SetNumber during a long roll leaves its own target on display.
        [Fact]
        public void TheNumberShowsEveryDigitAndTheNewestTarget()
        {
            GameHarness.Start();
            NumberController number = MakeNumber();
            number.SetNumber(1234567890);
            Frames(0.1f);
            Assert.Equal("0 (9)", number.transform.GetChild(9).name);

            NumberController rolling = MakeNumber();
            rolling.speed = 0.01f;   // 0.01 s a unit: up to 1000 takes 10 s; from about 100 down to 50 half a second
            rolling.SetNumber(1000);
            Frames(1f);
            rolling.SetNumber(50);
            Frames(15f);
            Assert.Equal(50, rolling.value);
        }

        // The banner's object shows while the mask fades and the banner slides, and hides when the slide ends.
        [Fact]
        public void TheLevelUpBannerShowsThenHides()
        {
            GameHarness.Start();
            GameObject staging = Make("LevelUp");
            Make("Mask", staging.transform).AddComponent<Image>();
            Make("Text", Make("Banner", staging.transform).AddComponent<Image>().transform).AddComponent<Text>();
            staging.SetActive(false);
            staging.AddComponent<LevelUpStagingController>().Initialize("ランクアップ！");
            Assert.True(staging.activeSelf);
            Frames(4f);
            Assert.False(staging.activeSelf);
        }

        // With a 150 px notch and a 100 px home bar, each element keeps clear of the edge it is anchored to.
        [Fact]
        public void ElementsKeepClearOfTheirOwnEdgesInsets()
        {
            GameHarness.Start();
            Screen.safeArea = new Rect(0f, 100f, 1080f, 1920f - 100f - 150f);
            try
            {
                RectTransform bottom = Make("Bottom").GetComponent<RectTransform>(), top = Make("Top").GetComponent<RectTransform>(), stretched = Make("Page").GetComponent<RectTransform>();
                bottom.anchorMin = bottom.anchorMax = new Vector2(0.5f, 0f);
                top.anchorMin = top.anchorMax = new Vector2(0.5f, 1f);
                stretched.anchorMin = new Vector2(0f, 0f);
                stretched.anchorMax = new Vector2(1f, 1f);
                stretched.offsetMin = stretched.offsetMax = Vector2.zero;
                foreach (RectTransform rt in new[] { bottom, top, stretched }) rt.gameObject.AddComponent<SafeAreaController>();
                Frames(0.1f);
                Assert.Equal(100f, bottom.anchoredPosition.y);
                Assert.Equal(-150f, top.anchoredPosition.y);
                Assert.Equal(100f, stretched.offsetMin.y);
                Assert.Equal(-150f, stretched.offsetMax.y);
            }
            finally { Screen.safeArea = new Rect(0f, 0f, 1080f, 1920f); }
        }

        // An Image with no sprite yet keeps its size; the list's children fade in by themselves; a child over the
        // rect on the screen turns red, one away from it green.
        [Fact]
        public void ImageSizeFadeInListAndRectCheckRunByThemselves()
        {
            GameHarness.Start();
            GameObject frame = Make("Frame");
            frame.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 200f);
            GameObject picture = Make("Picture", frame.transform);
            picture.AddComponent<Image>();
            picture.GetComponent<RectTransform>().sizeDelta = new Vector2(50f, 50f);
            picture.AddComponent<SetImageSize>();

            GameObject list = Make("List");
            Make("Row0", list.transform);
            Make("Row1", list.transform);
            list.AddComponent<UIFadeInListController>();

            RectTransform area = Make("Area").GetComponent<RectTransform>();
            area.sizeDelta = new Vector2(200f, 200f);
            area.position = new Vector3(540f, 960f, 0f);
            GameObject marks = Make("Marks");
            marks.transform.position = new Vector3(540f, 960f, 0f);
            Image over = Make("Over", marks.transform).AddComponent<Image>(), away = Make("Away", marks.transform).AddComponent<Image>();
            over.transform.position = new Vector3(560f, 940f, 0f);
            away.transform.position = new Vector3(100f, 100f, 0f);
            marks.AddComponent<SetActiveObjectOnElementInsideRect>().rectTransform = area;

            Frames(0.1f);
            Assert.Equal(0f, list.transform.GetChild(1).GetComponent<CanvasGroup>().alpha);
            Assert.Equal(Color.red, over.color);
            Assert.Equal(Color.green, away.color);
            Frames(2f);
            Assert.Equal(new Vector2(50f, 50f), picture.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(1f, list.transform.GetChild(1).GetComponent<CanvasGroup>().alpha);
            Assert.True(list.transform.GetChild(1).gameObject.activeSelf);
        }
    }
}
