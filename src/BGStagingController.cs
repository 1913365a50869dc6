/*
 * Fills its own RectTransform with falling sprite images: 25 are placed at random heights on
 * Start, then one more enters from above the canvas each time timer reaches time. No more are
 * added while it has 50 or more children. Each image gets an Element that moves it down every
 * frame and destroys it once it is fully below the canvas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BGStagingController : MonoBehaviour {

    /// <summary>
    /// Speed is subtracted once per frame and is not scaled by deltaTime.
    /// </summary>
    private class Element : MonoBehaviour {
        private RectTransform rectTransform;
        public float bottomY;
        public float speed;
        private void Start() {
            rectTransform = GetComponent<RectTransform>();
        }
        private void Update() {
            rectTransform.anchoredPosition += new Vector2(0f, -speed);
            if(rectTransform.anchoredPosition.y < bottomY) {
                Destroy(gameObject);
            }
        }
    }

    public float time;
    public float timer;
    public Material material;
    public List<Sprite> sprites;

    void Start() {
        for(int i = 0; i < 25; ++i) {
            Spawn(true);
        }
    }

    void Update() {
        timer += Time.deltaTime;
        // Timer is reset to zero rather than reduced by time, so at most one image spawns per
        // frame.
        if(time <= timer) {
            Spawn(false);
            timer = 0f;
        }
    }

    private void Spawn(bool isRandY) {
        if(50 <= transform.childCount) {
            return;
        }

        int i = Random.Range(0, sprites.Count);
        Image image = new GameObject(i.ToString()).AddComponent<Image>();
        image.raycastTarget = false;
        image.material = material;
        image.sprite = sprites[i];
        image.SetNativeSize();
        image.rectTransform.SetParent(transform);
        image.rectTransform.localScale = new Vector3(1f, 1f, 1f);
        image.transform.localPosition = new Vector3(0, 0, 0);
        // Canvas size is looked up by the object name "Canvas" on every spawn, and x is drawn
        // uniformly across its full width.
        Vector2 size = GameObject.Find("Canvas").GetComponent<RectTransform>().sizeDelta;
        float x = Random.Range(-size.x / 2f, size.x / 2f);
        // Non-random y puts the image centre half its height above the top edge: canvas 1920 tall
        // and image 200 tall gives 960 + 100 = 1060.
        float y = isRandY ? Random.Range(-size.y / 2f, size.y / 2f) : size.y / 2f + image.rectTransform.sizeDelta.y / 2;
        image.rectTransform.anchoredPosition = new Vector2(x, y);
        Element e = image.gameObject.AddComponent<Element>();
        // Mirror of the entry point: with the same numbers, -960 - 100 = -1060, reached once the
        // image has fully left the bottom.
        e.bottomY = -size.y / 2f - image.rectTransform.sizeDelta.y / 2f;
        // The integer overload excludes the maximum, so speed is 2 or 3.
        e.speed = Random.Range(2, 4);
    }
}
