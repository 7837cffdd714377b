using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RoR2.UI;

namespace SevenUI
{
    // Gold and lunar coins sit side by side in one cluster. The cluster's layout group is
    // turned off, and each currency gets a panel sized to its amount, with a fixed gap
    // between them.
    internal sealed class CurrencyRow
    {
        /// <summary>
        /// Panel width is PaddingX + sign + SignGap + amount + PaddingX. For example, the lunar
        /// coin (16) with an amount 40 wide gives 14 + 16 + 8 + 40 + 14 = 92.
        /// </summary>
        private const float PanelHeight = 40f;
        private const float PaddingX = 14f;
        private const float SignGap = 8f;
        private const float PanelGap = 8f;

        // Font sizes for the amount and for a sign typed as plain text.
        private const float AmountFontSize = 24f;
        private const float DollarFontSize = 20f;

        // What tells the game's sprite-font token apart from a currency sign typed as a string.
        private const string SpriteTag = "<sprite";

        // Drawn to stand in for the lunar coin's sign. Named so it can be told apart from
        // the game's own children.
        public const string LunarCoinName = "SevenUILunarCoin";
        private const float CoinSize = 16f;

        private readonly RectTransform cluster;
        private readonly System.Collections.Generic.List<Currency> currencies = new System.Collections.Generic.List<Currency>();

        public CurrencyRow(HUD hud, RectTransform cluster, StyleRecorder recorder)
        {
            this.cluster = cluster;
            // With the layout group left on, it would override the positions that Layout sets.
            recorder.Disable(cluster.GetComponent<LayoutGroup>());

            foreach (MoneyText money in cluster.GetComponentsInChildren<MoneyText>(true))
            {
                // Only direct children of the cluster that have an amount text become panels.
                if (money.transform.parent != cluster || !money.targetText)
                {
                    continue;
                }

                Currency currency = new Currency { Rect = (RectTransform)money.transform, Amount = money.targetText };

                // The sign is the first direct-child text other than the amount. Deeper texts are
                // ignored.
                foreach (TMP_Text text in money.GetComponentsInChildren<TMP_Text>(true))
                {
                    if (text != money.targetText && text.transform.parent == money.transform)
                    {
                        currency.Sign = text;
                        break;
                    }
                }

                // Recorded here, before Layout first moves or resizes it.
                recorder.RecordRect(currency.Rect);

                // A currency that is neither gold nor lunar keeps its own colour.
                Color? color = money == hud.moneyText ? Palette.Money
                             : money == hud.lunarCoinText ? Palette.LunarCoin
                             : (Color?)null;
                // Read before StyleAmount overwrites it with AmountFontSize, because StyleSign
                // scales from the game's size.
                float gameAmountSize = currency.Amount.fontSize;
                StyleAmount(currency.Amount, color, recorder);
                StyleSign(currency.Sign, gameAmountSize, color, recorder);

                // The lunar coin's sign is drawn as an image instead.
                if (money == hud.lunarCoinText)
                {
                    currency.Coin = AddCoin(currency, recorder);
                }

                currencies.Add(currency);
            }
        }

        /// <summary>
        /// False once the cluster has been destroyed.
        /// </summary>
        public bool Alive => cluster;

        public void Update()
        {
            bool changed = false;

            foreach (Currency currency in currencies)
            {
                if (!currency.Rect || !currency.Amount)
                {
                    continue;
                }

                // ShownAmount starts null, so the first Update with any text triggers a layout.
                bool active = currency.Rect.gameObject.activeSelf;
                string text = currency.Amount.text;

                if (active != currency.ShownActive || !string.Equals(text, currency.ShownAmount, System.StringComparison.Ordinal))
                {
                    currency.ShownActive = active;
                    currency.ShownAmount = text;
                    changed = true;
                }
            }

            if (changed)
            {
                Layout();
            }
        }

        private void Layout()
        {
            float x = 0f;

            foreach (Currency currency in currencies)
            {
                // Hidden currencies take no space, and the next panel moves left into the gap.
                if (!currency.Rect || !currency.Amount || !currency.ShownActive)
                {
                    continue;
                }

                // The coin's width is fixed. With no sign the width is 0, but SignGap is still
                // added.
                float sign = currency.Coin
                    ? CoinSize
                    : currency.Sign ? currency.Sign.preferredWidth : 0f;
                float amount = currency.Amount.preferredWidth;

                // A sign is placed at its own width. Where the coin stands in for it, the
                // sign stays hidden and isn't placed.
                if (currency.Sign && !currency.Coin)
                {
                    Place((RectTransform)currency.Sign.transform, 0f, PaddingX, sign);
                }
                Place((RectTransform)currency.Amount.transform, 1f, -PaddingX, amount);

                float width = PaddingX + sign + SignGap + amount + PaddingX;

                // Top-left anchor and pivot, so x counts rightward from the cluster's left edge.
                currency.Rect.anchorMin = currency.Rect.anchorMax = currency.Rect.pivot = new Vector2(0f, 1f);
                currency.Rect.anchoredPosition = new Vector2(x, 0f);
                currency.Rect.sizeDelta = new Vector2(width, PanelHeight);

                x += width + PanelGap;
            }
        }

        // The coin image replaces the lunar sign, which is faded out.
        private static RectTransform AddCoin(Currency currency, StyleRecorder recorder)
        {
            if (currency.Sign)
            {
                // Alpha 0 hides the sign but keeps it in place. Layout uses CoinSize instead of
                // its width.
                currency.Sign.alpha = 0f;
            }

            RectTransform rect = UiFactory.NewObject(LunarCoinName, currency.Rect);
            GameObject coin = rect.gameObject;
            rect.pivot = new Vector2(0f, 0.5f);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 0.5f);
            // Placed where the sign would sit, PaddingX in from the left.
            rect.anchoredPosition = new Vector2(PaddingX, 0f);
            rect.sizeDelta = new Vector2(CoinSize, CoinSize);

            Image image = coin.AddComponent<Image>();
            image.sprite = FlatSprite.LunarCoin;
            image.color = Palette.LunarCoin;
            // The coin never catches pointer events.
            image.raycastTarget = false;

            recorder.Add(coin);
            return rect;
        }

        // Anchored around one edge at full height.
        private static void Place(RectTransform text, float side, float offset, float width)
        {
            // A side of 0 pins the text to the left edge, and 1 pins it to the right. A height
            // delta of 0 means full panel height.
            text.anchorMin = new Vector2(side, 0f);
            text.anchorMax = new Vector2(side, 1f);
            text.pivot = new Vector2(side, 0.5f);
            text.anchoredPosition = new Vector2(offset, 0f);
            text.sizeDelta = new Vector2(width, 0f);
        }

        private static void StyleAmount(TMP_Text amount, Color? color, StyleRecorder recorder)
        {
            recorder.Record(amount);
            recorder.RecordRect((RectTransform)amount.transform);

            amount.fontSize = AmountFontSize;
            // Adds bold and keeps any other styles.
            amount.fontStyle |= FontStyles.Bold;
            amount.alignment = TextAlignmentOptions.Right;
            amount.margin = Vector4.zero;

            // Width is fitted to the digits, so it stays on one line.
            UiFactory.KeepOnOneLine(amount);

            if (color.HasValue)
            {
                amount.color = color.Value;
            }
        }

        // A sprite sign keeps its size relative to the amount; a sign typed as text gets a
        // fixed size.
        private static void StyleSign(TMP_Text sign, float gameAmountSize, Color? color, StyleRecorder recorder)
        {
            if (!sign)
            {
                return;
            }

            recorder.Record(sign);
            recorder.RecordRect((RectTransform)sign.transform);

            // A sprite sign is scaled by the same ratio as the amount. For example, a game amount
            // of 32 and a sign of 32 gives 32 * 24 / 32 = 24. A game size of 0 falls back to
            // DollarFontSize rather than dividing by zero.
            sign.fontSize = sign.text.Contains(SpriteTag) && gameAmountSize > 0f
                ? sign.fontSize * AmountFontSize / gameAmountSize
                : DollarFontSize;

            sign.alignment = TextAlignmentOptions.Left;
            sign.margin = Vector4.zero;
            UiFactory.KeepOnOneLine(sign);

            if (color.HasValue)
            {
                sign.color = color.Value;
            }
        }

        private sealed class Currency
        {
            public RectTransform Rect;
            public TMP_Text Sign;

            // Stands in for the lunar coin's sign.
            public RectTransform Coin;
            public TMP_Text Amount;

            public string ShownAmount;
            public bool ShownActive;
        }
    }
}
