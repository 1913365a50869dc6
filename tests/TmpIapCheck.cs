using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
namespace Tests
{
    [Collection("Engine")]
    public class TmpIapCheck
    {
        [Fact]
        public void Flow()
        {
            GameObject go = new GameObject("shop");
            GameObject blocker = new GameObject("Blocker"); blocker.transform.SetParent(go.transform);
            IapPurchase iap = go.AddComponent<IapPurchase>();
            Dictionary<string, Product> got = null;
            iap.InitializeIAP(new List<string> { "a", "b" }, d => got = d);
            Assert.Equal("¥---", got["b"].metadata.localizedPriceString);
            blocker.SetActive(true);
            iap.PurchaseButtonClick("a");
            Assert.False(blocker.activeSelf);
            UnityPurchasing.SetAnswerPaidForTests(true);
            blocker.SetActive(true);
            iap.PurchaseButtonClick("a");
            UnityPurchasing.SetAnswerPaidForTests(false);
            Assert.False(blocker.activeSelf);
            UniWebView w = go.AddComponent<UniWebView>();
            string started = null;
            w.LoadHTMLString("<p>Hello <b>there</b></p>", null);
            w.OnPageStarted += (v, u) => { started = u; v.Show(); };
            EngineLoop.RunUntilIdle(10);
            Assert.Equal("about:blank", started);
            Assert.Equal("[web] Hello there", w.ConsoleText);
            Object.DestroyImmediate(go);
        }
    }
}
