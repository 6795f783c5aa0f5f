/*
 * Runs the shop screen, where a footer button opens a list dialog to buy items for gold, trade
 * rare stones, buy equipment through in-app purchase, sell items, or leave for another place. Each
 * list is rebuilt into the shared listDialogComponent, one cell per entry, and the cells' heights
 * are added up to size the dialog before it opens as a modal. Buying and selling share one count
 * dialog and the fields confirmCount, confirmCountMax and selectItemPrice, which a cell handler
 * fills before opening it. isBtnLock stops a second tap from opening another dialog while one is
 * in progress. The shop character's message balloon drives the greeting on the first visit and an
 * endless loop of idle lines after that.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ShopScene : MonoBehaviour
{
    /// <summary>
    /// Particle effect that is moved to and replayed at each screen press in Update.
    /// </summary>
    public ParticleSystem touchEffect;
    public GameObject canvas;
    public StandCharacter standCharacter;
    public Header header;
    public Button footerBtn1;
    public Button footerBtn2;
    public Button footerBtn3;
    public Button footerBtn4;
    public Button footerBtn5;
    public Text footerBtn1Txt;
    public Text footerBtn2Txt;
    public Text footerBtn3Txt;
    public Text footerBtn4Txt;
    public Text footerBtn5Txt;
    /// <summary>
    /// Shared list container; every show*List method clears it and refills it, so only one list is
    /// built at a time.
    /// </summary>
    public ListDialog listDialogComponent;

    private bool isConfirmCountDialog = false;
    /// <summary>
    /// Quantity chosen in the count dialog; the buy and sell handlers reset it to 1 and the input
    /// field listener keeps it in step with the typed value.
    /// </summary>
    private int confirmCount = 1;
    /// <summary>
    /// Upper limit for the count field: for buying, what the player can afford (capped at 999); for
    /// selling, the number held.
    /// </summary>
    private int confirmCountMax = 0;
    /// <summary>
    /// Per-unit price (the buy price or the sell price) used to show the running total in
    /// priceText.
    /// </summary>
    private int selectItemPrice = 0;
    /// <summary>
    /// Count dialog shared by buying and selling; its button listeners are removed and added again
    /// each time it opens.
    /// </summary>
    public GameObject confirmCountDialog;
    public Image confirmCountItemIcon;
    public Text confirmCountItemNameText;
    public Text confirmCountTitleText;
    public InputField confirmCountField;
    public Text confirmCountText;
    public Text priceText;
    public Button confirmCountDialogBtn;
    public Text confirmCountDialogBtnText;
    private GameObject ListDialog;

    /// <summary>
    /// Tap guard shared by the footer buttons, the list cells and the character's messages; while
    /// true, handlers return without acting.
    /// </summary>
    private bool isBtnLock = false;

    /// <summary>
    /// Object shown during in-app purchase work through startLoading and hidden again by
    /// stopLoading.
    /// </summary>
    public Button loadingLock;

    // Start is called before the first frame update
    void Start()
    {
        // Fills the header status first; the purchase and sale callbacks call it again so the
        // shown money stays current.
        header.setHeaderStatus();
        // Empties the shared list before the header moves to another scene.
        header.beforeTransferAction = () => {
            listDialogComponent.clearListDialog();
        };

        // All five footer buttons start by checking isBtnLock, so one lock covers all of them.
        footerBtn1.onClick.AddListener(footerBtnAction1);
        footerBtn2.onClick.AddListener(footerBtnAction2);
        footerBtn3.onClick.AddListener(footerBtnAction3);
        footerBtn4.onClick.AddListener(footerBtnAction4);
        footerBtn5.onClick.AddListener(footerBtnAction5);

        // Footer labels are looked up through LocalizeManager, keyed by the Japanese text.
        footerBtn1Txt.text = LocalizeManager.Instance.Get("アイテム");
        footerBtn2Txt.text = LocalizeManager.Instance.Get("鉱石交換");
        footerBtn3Txt.text = LocalizeManager.Instance.Get("装備品");
        footerBtn4Txt.text = LocalizeManager.Instance.Get("売却");
        footerBtn5Txt.text = LocalizeManager.Instance.Get("場所移動");

        // Validates the count as it is typed: empty, non-numeric or non-positive input greys out
        // the confirm button and clears the total, so the button's own handler, which repeats this
        // check, does nothing.
        confirmCountField.onValueChanged.AddListener((string text) =>
        {
            // TryParse also rejects values beyond int range, so very long digit strings count as
            // invalid.
            if (Common.IsNullOrWhiteSpace(confirmCountField.text) || !int.TryParse(confirmCountField.text, out int typedCount) || typedCount <= 0)
            {
                priceText.text = "";
                confirmCountDialogBtn.image.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            }
            else
            {
                confirmCountDialogBtn.image.color = new Color(1f, 1f, 1f, 1f);
                // Accepted text becomes confirmCount before it is checked against the maximum.
                this.confirmCount = typedCount;
                // Values above the maximum are clamped by rewriting the field; for example with
                // confirmCountMax 8, typing 20 makes the field read "8" and confirmCount 8.
                if (confirmCountMax < confirmCount)
                {
                    confirmCountField.text = confirmCountMax.ToString();
                    this.confirmCount = int.Parse(confirmCountField.text);
                }
                // Total is unit price times count; a 300G item with count 8 shows 2400G.
                priceText.text = LocalizeManager.Instance.Get("合計：") + (selectItemPrice * confirmCount).ToString() + "G";
            }
        });

        // The character gets no extra tap action here; only its message start and end callbacks
        // are wired.
        standCharacter.setCharacterBtnAction(null);
        // While the character is speaking the footer and header are locked, and they unlock when
        // its messages end.
        standCharacter.messageStartAction = () => {
            setBtnLock(true);
        };
        standCharacter.messageEndAction = () => {
            setBtnLock(false);
        };

        // First visit: the screen stays locked while a queued greeting plays, then a welcome gift
        // is given.
        if (!GameManager.Instance.nowData.isVisitedShop)
        {
            setBtnLock(true);
            this.standCharacter.messageList.Add(LocalizeManager.Instance.Get("いらっしゃーい。\n冒険者さんかな？"));
            this.standCharacter.messageList.Add(LocalizeManager.Instance.Get("おお！召喚師さんなんですね！\n色々と置いてるのでゆっくり見て行ってくださいな。"));
            this.standCharacter.messageList.Add(LocalizeManager.Instance.Get("回復薬なんかはゴールドでいいんですけど、貴重なアイテムは稀砿石との交換としてますね。"));
            this.standCharacter.messageList.Add(LocalizeManager.Instance.Get("あと、異界の装備品に関しては異界の通貨での支払いをお願いしますね！"));
            this.standCharacter.messageList.Add(LocalizeManager.Instance.Get("あ、そうだ！\nお近づきの印にこちら貰ってくださいな♪"));
            // Runs once the last greeting balloon closes: it records the visit, saves, adds the
            // gift items, and then swaps itself out for the idle loop.
            this.standCharacter.balloonCloseAction = () =>
            {
                // The visit flag is set and saved before the items are added, so later visits take
                // the else branch.
                GameManager.Instance.nowData.isVisitedShop = true;
                GameManager.Instance.saveGameData();
                // Gift items are added by item id and count.
                GameManager.Instance.addItem(4, 5);
                GameManager.Instance.addItem(7, 2);
                GameManager.Instance.addItem(10, 1);
                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("よろず屋の店主から\n回復アイテムを貰いました。"));
                setMessage();
                // From this point each balloon close queues another random idle line.
                this.standCharacter.balloonCloseAction = () =>
                {
                    setMessage();
                };
            };
            // Starts the queued greeting by invoking the character's button action.
            this.standCharacter.CharacterBtnAction(0.2f);
        }
        else
        {
            // Return visits get a single welcome line, after which the idle loop runs through
            // setMessage(string).
            this.setMessage(LocalizeManager.Instance.Get("いらっしゃーい。\nいっぱい買って行ってね♪"));
        }
    }

    /// <summary>
    /// Picks one of two idle lines at random and queues it through setMessage(string).
    /// </summary>
    void setMessage()
    {
        string message = "";

        // The int overload of Random.Range excludes its upper bound, so only 0 or 1 comes out;
        // default shares case 1's line.
        switch (UnityEngine.Random.Range(0, 2))
        {
            case 0:
                message = LocalizeManager.Instance.Get("仕入れ先はナイショかな♪\nあ、悪いことはしてないよ！");
                break;
            case 1:
            default:
                message = LocalizeManager.Instance.Get("何をお求めです？");
                break;
        }

        this.setMessage(message);
    }

    /// <summary>
    /// Queues a line for the character and sets the balloon close callback to queue another random
    /// line, so after each close a new message is queued, again and again.
    /// </summary>
    void setMessage(string message)
    {
        this.standCharacter.messageList.Add(message);
        // This replaces any earlier close callback, including the first-visit gift callback once
        // that has run.
        this.standCharacter.balloonCloseAction = () =>
        {
            setMessage();
        };
    }

    // Update is called once per frame
    void Update()
    {
        // Mouse button 0 also covers a primary touch on mobile through Unity's input mapping.
        if (Input.GetMouseButtonDown(0))
        {
            touchEffect.Clear();
            // A z of 5 places the effect 5 world units in front of the main camera under the
            // pressed screen point.
            touchEffect.gameObject.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 5f));
            touchEffect.Play();
        }
    }

    /// <summary>
    /// The lock is set and released within this same call, so it only blocks re-entry while the
    /// list is being built and shown.
    /// </summary>
    void footerBtnAction1()
    {
        if (isBtnLock)
        {
            return;
        }

        // Same lock pattern as the other footer actions, except the move action, which keeps the
        // lock until its dialog closes.
        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.showBuyNormalItemList();
        isBtnLock = false;
    }

    void footerBtnAction2()
    {
        if (isBtnLock)
        {
            return;
        }

        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        showTradeItemList();
        isBtnLock = false;
    }

    void footerBtnAction3()
    {
        if (isBtnLock)
        {
            return;
        }

        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        // Equipment purchase takes one of three paths: the China build sells it for gold, while
        // otherwise in-app purchase is used, reached directly once confirmed, or first through the
        // age check.
        if (GameManager.IsChina())
        {
            showBuyEquipList_China();
        }
        else if (GameManager.Instance.nowData.isConfirmIAB || GameManager.Instance.isChinese())
        {
            this.showBuyIABItemList();
        }
        else
        {
            // Other players first get the age question; a yes answer marks the check as confirmed.
            this.showConfirmAdult();
        }
        isBtnLock = false;
    }

    void footerBtnAction4()
    {
        if (isBtnLock)
        {
            return;
        }

        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        this.showSellItemList();
        isBtnLock = false;
    }

    /// <summary>
    /// Opens the move dialog; unlike the other footer actions, the lock is released only when that
    /// dialog closes.
    /// </summary>
    void footerBtnAction5()
    {
        if (isBtnLock)
        {
            return;
        }

        isBtnLock = true;
        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
        // Move dialog comes from PrefabManager and is handed back to it in the close callback
        // below.
        var prefab = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/MoveDialog"), Vector3.zero, Quaternion.identity);
        MoveDialog moveDialogComponent = prefab.GetComponent<MoveDialog>();
        moveDialogComponent.canvas = canvas;
        moveDialogComponent.setButtonOnClick(MoveDialog.SceneType.Shop);
        moveDialogComponent.beforeTransferAction = () => {
            listDialogComponent.clearListDialog();
        };
        // The idle loop is stopped and pending lines cleared so the character stays quiet while
        // the move menu is open.
        standCharacter.balloonCloseAction = null;
        standCharacter.clearMessage();
        // Close callback returns the prefab, releases the lock and restarts the idle line loop.
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, prefab, LocalizeManager.Instance.Get("【移動メニュー】")), () => {
            PrefabManager.Instance.ReleaseGameObject(prefab);
            isBtnLock = false;
            setMessage();
        });
    }

    /// <summary>
    /// Builds the gold shop list; tapping a cell opens the count dialog, limited by how many the
    /// player can afford.
    /// </summary>
    void showBuyNormalItemList()
    {
        var tableItemList = ItemTable.getNormalShopItemList();
        float addY = 0;
        // Clearing first keeps cells from an earlier list out of this one.
        listDialogComponent.clearListDialog();
        foreach (var tableItem in tableItemList)
        {
            // Each cell is placed at the running height addY, so the cells stack in table order.
            var obj = listDialogComponent.addImageTextButtonListCell(addY);
            var listCell = obj.GetComponent<ImageTextButtonListCell>();
            // Cell handler: sets the lock, works out the affordable maximum and fills the shared
            // count dialog before showing it.
            listCell.initCellParameter(tableItem.id, tableItem.name, tableItem.detail, LocalizeManager.Instance.Get("価格：") + tableItem.price.ToString() + "G", tableItem.getSprite(), (listCell) => {
                if (isBtnLock)
                {
                    return;
                }
                isBtnLock = true;
                var selectItem = new ItemTable(listCell.id);
                selectItemPrice = selectItem.price;
                // Integer division gives how many can be afforded; for example 2500G at 300G each
                // gives 8.
                confirmCountMax = GameManager.Instance.nowData.money / selectItemPrice;
                if (confirmCountMax <= 0)
                {
                    isBtnLock = false;
                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("お金が足りません。"));
                }
                else
                {
                    // The affordable count is capped at 999; 100000G at 10G each would give 10000,
                    // which becomes 999.
                    if (confirmCountMax > 999)
                    {
                        confirmCountMax = 999;
                    }

                    confirmCountItemIcon.sprite = selectItem.getSprite();
                    confirmCountItemNameText.text = selectItem.name;
                    confirmCountTitleText.text = LocalizeManager.Instance.Get("購入数");
                    // The dialog always opens at count 1 with its total for one item.
                    confirmCountField.text = "1";
                    confirmCount = 1;
                    confirmCountText.text = "/ " + confirmCountMax.ToString();
                    priceText.text = LocalizeManager.Instance.Get("合計：") + (selectItemPrice * confirmCount).ToString() + "G";
                    // Listeners from the previous opening, which may have been a sale, are removed
                    // before the buy action is added.
                    confirmCountDialogBtn.onClick.RemoveAllListeners();
                    confirmCountDialogBtnText.text = LocalizeManager.Instance.Get("購入する");
                    // On confirm: re-checks the field, then closes the top modal, and only after
                    // it has closed charges the money and adds the items.
                    confirmCountDialogBtn.onClick.AddListener(() =>
                    {
                        // Invalid text leaves the dialog open and changes nothing.
                        if (Common.IsNullOrWhiteSpace(confirmCountField.text) || !int.TryParse(confirmCountField.text, out int typedCount) || typedCount <= 0)
                        {
                            return;
                        }

                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                        // The last entry of modalDialogList is taken as the dialog on top, here
                        // the count dialog.
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            isBtnLock = false;
                            // Cost is the unit price times confirmCount, the value kept clamped to
                            // confirmCountMax by the field listener.
                            GameManager.Instance.addMoney(-(selectItem.price * confirmCount));
                            GameManager.Instance.addItem(selectItem.id, confirmCount);
                            if (GameManager.Instance.isJapanese())
                            {
                                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "を\n" + confirmCount + "個購入しました。");
                            }
                            else if (GameManager.Instance.isChinese())
                            {
                                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "购买了" + confirmCount.ToString() + "个" + selectItem.name);
                            }
                            else
                            {
                                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "\n\nBought " + confirmCount.ToString() + " pcs.");
                            }

                            this.header.setHeaderStatus();
                        });
                    });
                    // Closing the count dialog by any route also releases the lock.
                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.confirmCountDialog), () => {
                        isBtnLock = false;
                    });
                }
            });
            // addY grows by each cell's height, so after the loop it is the total list height, or
            // 0 if the table was empty.
            addY += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        // A height of 0 means no cells were added, so a message is shown instead of an empty list.
        if (addY <= 0)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("購入可能なアイテムがありません。"));
        }
        else
        {
            RectTransform listDialogRect = (RectTransform)listDialogComponent.gameObject.transform;
            // List is resized to fit its cells exactly before being shown as a modal.
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, addY, 0f);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【アイテム購入】")));
        }
    }

    /// <summary>
    /// Builds the list of goods traded for rare stones; price is counted in stones, not gold.
    /// </summary>
    void showTradeItemList()
    {
        var list = ItemTable.getTradeShopItemList();
        float addY = 0;
        listDialogComponent.clearListDialog();
        // Only the first held trade-stone entry is used as the stones the player can spend.
        List<ItemModel> haveTradeItemList = GameManager.Instance.getHaveItemList(ItemModel.ITEM_TYPE.TRADE_STONE);
        ItemModel tradeItem = null;
        // tradeItem stays null when no stones are held; the comparisons below count that as 0.
        if (haveTradeItemList != null && haveTradeItemList.Count > 0)
        {
            tradeItem = haveTradeItemList[0];
        }
        foreach (var tableItem in list)
        {
            var obj = listDialogComponent.addImageTextButtonListCell(addY);
            var listCell = obj.GetComponent<ImageTextButtonListCell>();
            bool isTrading = false;
            string tradeMessage = string.Empty;
            UnityAction<ImageTextButtonListCell> action = null;
            // Current holding of this entry, used to mark equipment the player already owns.
            var haveTradeItem = GameManager.Instance.loadItem(tableItem.id);
            // Equipment types already held show as traded with no action; other types stay
            // tradable however many are held.
            if (haveTradeItem != null && haveTradeItem.haveCount > 0 && (tableItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_ATK || tableItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_DEF || tableItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_SPD || tableItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_MAG || tableItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_CRITICAL))
            {
                isTrading = true;
                tradeMessage = LocalizeManager.Instance.Get("交換済");
            }
            else
            {
                tradeMessage = LocalizeManager.Instance.Get("稀鉱石：") + tableItem.price.ToString() + LocalizeManager.Instance.Get("個");
                // Tap handler for items that can still be traded: it shows the shortfall or asks
                // for confirmation.
                action = (listCell) => {
                    if (isBtnLock)
                    {
                        return;
                    }

                    var selectItem = new ItemTable(listCell.id);

                    // Shortfall is price minus stones held; for example price 10 with 3 held
                    // reports 7 missing.
                    if ((tradeItem == null ? 0 : tradeItem.haveCount) < selectItem.price)
                    {
                        if (GameManager.Instance.isJapanese())
                        {
                            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "稀鉱石が" + (selectItem.price - (tradeItem == null ? 0 : tradeItem.haveCount)) + "個足りません。");
                        }
                        else if (GameManager.Instance.isChinese())
                        {
                            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "稀有矿石还差" + (selectItem.price - (tradeItem == null ? 0 : tradeItem.haveCount)) + "个。");
                        }
                        else
                        {
                            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "Rare Metal is not enough\n" + (selectItem.price - (tradeItem == null ? 0 : tradeItem.haveCount)) + " pcs.");
                        }
                    }
                    else
                    {
                        // The lock is set only after the stone count has been checked, so a
                        // shortfall message leaves it free.
                        isBtnLock = true;

                        ConfirmDialogView confirmDialog;
                        if (GameManager.Instance.isJapanese())
                        {
                            confirmDialog = GameManager.Instance.createConfirmDialog("稀鉱石" + selectItem.price + "個と\n" + selectItem.name + "を交換しますか？\n\n所持稀鉱石  " + (tradeItem == null ? 0 : tradeItem.haveCount) + "個", "交換する");
                        }
                        else if (GameManager.Instance.isChinese())
                        {
                            confirmDialog = GameManager.Instance.createConfirmDialog("要用稀有矿石" + selectItem.price + "个交换『" + selectItem.name + "』吗？\n\n所持稀有矿石  " + (tradeItem == null ? 0 : tradeItem.haveCount) + "个", "进行交换");
                        }
                        else
                        {
                            confirmDialog = GameManager.Instance.createConfirmDialog(selectItem.name + "\n\nTrade of Rare Metal[" + selectItem.price + " pcs]?\n(Rare Metal possettion :" + (tradeItem == null ? 0 : tradeItem.haveCount) + "pcs)", "Trade");
                        }
                        // Release routine shared by the confirm path and the dialog close
                        // callback: it frees the lock and returns the confirm prefab.
                        UnityAction closedAct = new UnityAction(() => {
                            isBtnLock = false;
                            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        });
                        // On confirm: closes the top modal, then grants one item and removes the
                        // price in stones.
                        confirmDialog.singleBtn.onClick.AddListener(() => {
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();
                                GameManager.Instance.addItem(selectItem.id, 1);
                                // tradeItem is non-null here because the stone check above only
                                // passes when stones are held, given a positive price.
                                GameManager.Instance.addItem(tradeItem.id, -selectItem.price);
                                // Equipment can be owned only once, so its cell is switched to
                                // traded, dimmed and left without an action right away.
                                if (selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_ATK || selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_DEF || selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_SPD || selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_MAG || selectItem.type == (int)ItemModel.ITEM_TYPE.EQUIP_CRITICAL)
                                {
                                    listCell.detail2.text = LocalizeManager.Instance.Get("交換済");
                                    listCell.disableCellColor(true);
                                    listCell.setCellBtnAction(null);
                                }
                                if (GameManager.Instance.isJapanese())
                                {
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + "を\n受け取りました。");
                                }
                                else if (GameManager.Instance.isChinese())
                                {
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "得到了" + selectItem.name + "。");
                                }
                                else
                                {
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + " is received.");
                                }
                            });
                        });
                        // Closing the confirm dialog by other means also runs closedAct.
                        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject), closedAct);
                    }
                };
            }
            // A null action together with the trailing flag sets up cells that cannot be traded.
            listCell.initCellParameter(tableItem.id, tableItem.name, tableItem.detail, tradeMessage, tableItem.getSprite(), action, isTrading);
            addY += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        if (addY <= 0)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("交換可能なアイテムがありません。"));
        }
        else
        {
            RectTransform listDialogRect = (RectTransform)listDialogComponent.gameObject.transform;
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, addY, 0f);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【鉱石交換】")));
        }
    }

    /// <summary>
    /// Gold-priced equipment list for the China build, built from the same table as the in-app
    /// list.
    /// </summary>
    void showBuyEquipList_China()
    {
        List<ItemTable> tableItemList = ItemTable.getIABShopItemList();
        float addY = 0;
        listDialogComponent.clearListDialog();
        foreach (ItemTable tableItem in tableItemList)
        {
            var obj = listDialogComponent.addImageTextButtonListCell(addY);
            var listCell = obj.GetComponent<ImageTextButtonListCell>();
            bool isPurchase = false;
            string price = string.Empty;
            UnityAction<ImageTextButtonListCell> action = null;

            ItemModel equip = GameManager.Instance.loadItem(tableItem.id);
            // Owned entries whose type is at least 1002 show as purchased and get no action.
            if (equip != null && equip.haveCount > 0 && tableItem.type >= 1002)
            {
                isPurchase = true;
                price = LocalizeManager.Instance.Get("購入済");
            }
            else
            {
                price = LocalizeManager.Instance.Get("価格：") + tableItem.price.ToString() + "G";
                // Tap handler: checks the money, then asks for confirmation of a single purchase.
                action = (listCell) => {
                    if (isBtnLock)
                    {
                        return;
                    }
                    var selectItem = new ItemTable(listCell.id);

                    isBtnLock = true;
                    // The lock is set before the money check and released again when the player
                    // cannot afford the item.
                    if (GameManager.Instance.nowData.money < selectItem.price)
                    {
                        isBtnLock = false;
                        GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("お金が足りません。"));
                    }
                    else
                    {
                        // Confirmation text puts the item name and gold price above the question.
                        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(selectItem.name + "\n(" + selectItem.price + " G)\n" + LocalizeManager.Instance.Get("購入しますか？"), LocalizeManager.Instance.Get("購入する"));
                        UnityAction closedAct = new UnityAction(() => {
                            isBtnLock = false;
                            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
                        });
                        // On confirm, once the top modal has closed, adds one item, takes the
                        // price and marks the cell as purchased.
                        confirmDialog.singleBtn.onClick.AddListener(() => {
                            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                            // closedAct runs first, so the lock is free and the prefab returned
                            // before the purchase is applied.
                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                closedAct();
                                GameManager.Instance.addItem(selectItem.id, 1);
                                GameManager.Instance.addMoney(-(selectItem.price));
                                listCell.detail2.text = LocalizeManager.Instance.Get("購入済");
                                listCell.disableCellColor(true);
                                listCell.setCellBtnAction(null);
                                header.setHeaderStatus();
                            });
                        });
                        // The close callback is the same closedAct, so backing out also releases
                        // the lock.
                        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject), closedAct);
                    }
                };
            }
            listCell.initCellParameter(tableItem.id, tableItem.name, tableItem.detail, price, tableItem.getSprite(), action, isPurchase);
            addY += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
        }

        if (addY <= 0)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("購入可能なアイテムがありません。"));
        }
        else
        {
            RectTransform listDialogRect = (RectTransform)this.listDialogComponent.gameObject.transform;
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, addY, 0f);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, this.listDialogComponent.gameObject, LocalizeManager.Instance.Get("【装備品購入】")));
        }
    }

    /// <summary>
    /// Age gate before in-app purchases: the left button leads on to the parental-permission
    /// question, and the right button opens the list and records the check as confirmed.
    /// </summary>
    void showConfirmAdult()
    {
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("20歳未満の方が課金アイテムを購入する場合、親権者（お父さんやお母さん）の許可が必要です。\n\nあなたは20歳以上ですか？"), LocalizeManager.Instance.Get("いいえ"), LocalizeManager.Instance.Get("はい"));
        UnityAction closedAct = new UnityAction(() => {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        });
        // Left button: closes this dialog, returns its prefab and asks about parental permission.
        confirmDialog.leftBtn.onClick.AddListener(() => {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                closedAct();
                showConfirmParent();
            });
        });
        // Right button: opens the in-app list and stores the confirmation, so footer action 3
        // skips this question afterwards.
        confirmDialog.rightBtn.onClick.AddListener(() => {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                closedAct();
                this.showBuyIABItemList();
                // The flag is stored after the list has been requested; both happen in the same
                // close callback.
                GameManager.Instance.setIsConfirmIAB(true);
            });
        });
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject), closedAct);
    }

    /// <summary>
    /// Second step for players who answered the age question with the left button: the left button
    /// here only shows a reminder message, and the right button goes on to the in-app list.
    /// </summary>
    void showConfirmParent()
    {
        ConfirmDialogView confirmDialog = GameManager.Instance.createConfirmDialog(LocalizeManager.Instance.Get("必ず親・保護者の許可をもらってから購入して下さい。\n\n許可はもらいましたか？"), LocalizeManager.Instance.Get("いいえ"), LocalizeManager.Instance.Get("はい"));
        UnityAction closedAct = new UnityAction(() => {
            PrefabManager.Instance.ReleaseGameObject(confirmDialog.gameObject);
        });
        // Left button: the reminder message is shown and no purchase list opens.
        confirmDialog.leftBtn.onClick.AddListener(() => {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                closedAct();
                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("課金アイテムを購入するときは、親・保護者に許可をもらってから、購入してください。"));
            });
        });
        // Right button: the same as the age dialog's right button, opening the list and saving the
        // confirmation.
        confirmDialog.rightBtn.onClick.AddListener(() => {
            SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/decision22");
            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                closedAct();
                this.showBuyIABItemList();
                GameManager.Instance.setIsConfirmIAB(true);
            });
        });
        GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, confirmDialog.gameObject), closedAct);
    }

    /// <summary>
    /// Shows in-app equipment for sale, starting the purchasing service first if needed and then
    /// calling itself again to build the list.
    /// </summary>
    void showBuyIABItemList()
    {
        // While the service initializes, the loading overlay stays up until the callback reports
        // success or failure.
        if (!IAPManager.Instance.IsInitialized())
        {
            // 非同期で初期化してから一覧を表示
            this.startLoading();
            IAPManager.Instance.InitializePurchasing((bool r) =>
            {
                if (r)
                {
                    // A successful start calls back into this method, which now takes the else
                    // branch.
                    this.showBuyIABItemList();
                }
                else
                {
                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("通信エラーが発生しました。\n\n装備品の購入には\nインターネット接続が必要です。"));
                }
                // The overlay is removed whether or not the service started.
                this.stopLoading();
            });
        }
        else
        {
            List<ItemTable> tableItemList = ItemTable.getIABShopItemList();
            float addY = 0;
            listDialogComponent.clearListDialog();
            foreach (ItemTable tableItem in tableItemList)
            {
                // Each table entry is matched to a store product by productId.
                var product = IAPManager.Instance.product(tableItem.productId);
                // Entries with no store product get no cell, so the list can be shorter than the
                // table.
                if (product == null)
                {
                    continue;
                }
                var obj = listDialogComponent.addImageTextButtonListCell(addY);
                var listCell = obj.GetComponent<ImageTextButtonListCell>();
                ItemModel model = GameManager.Instance.loadItem(tableItem.id);
                string price = string.Empty;
                UnityAction<ImageTextButtonListCell> action = null;
                bool isPurchase;
                // Three states: held in the save data (shown as bought, no action), bought in the
                // store but not held (restore on tap), or not bought (buy on tap).
                if (model != null && model.haveCount > 0)
                {
                    price = LocalizeManager.Instance.Get("購入済");
                    isPurchase = true;
                }
                else if (IAPManager.Instance.IsProductPurchased(tableItem.productId))
                {
                    // Restore state: the store reports the product as bought but the save data has
                    // no copy.
                    isPurchase = false;
                    price = LocalizeManager.Instance.Get("購入済(復元)");
                    // Restore closes the top modal and adds one copy without a new payment.
                    action = (listCell) => {
                        this.startLoading();
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            var inAppItem = new ItemTable(listCell.id);
                            GameManager.Instance.addItem(inAppItem.id, 1);
                            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, inAppItem.name + LocalizeManager.Instance.Get("\nを復元しました。"));
                            this.stopLoading();
                        });
                    };
                }
                else
                {
                    isPurchase = false;
                    // Price text uses the store's localized price string, not the table price.
                    price = LocalizeManager.Instance.Get("価格：") + product.metadata.localizedPriceString;
                    action = (listCell) => {
                        this.startLoading();
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            var selectItem = new ItemTable(listCell.id);
                            // Purchase runs after the list modal has closed; the loading overlay
                            // stays until success or failure.
                            IAPManager.Instance.purchase(selectItem.productId, (UnityEngine.Purchasing.Product p) => {
                                // 演出のため少し待たせる
                                GameManager.Instance.DelayAction(0.3f, () => {
                                    // On success, one item is added and a message shown after the
                                    // short delay.
                                    SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                                    GameManager.Instance.addItem(selectItem.id, 1);
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, selectItem.name + LocalizeManager.Instance.Get("\nを購入しました。"));
                                    this.stopLoading();
                                });
                            }, (UnityEngine.Purchasing.PurchaseFailureReason f) => {
                                // On failure the overlay is removed and a message shown; no item
                                // is added.
                                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("アイテムを購入できませんでした。"));
                                this.stopLoading();
                            });
                        });
                    };
                }
                // Cells are stacked the same way as in the other lists.
                listCell.initCellParameter(tableItem.id, tableItem.name, tableItem.detail, price, tableItem.getSprite(), action, isPurchase);
                addY += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
            }

            // If every product was skipped, addY stays 0 and a message is shown in place of the
            // list.
            if (addY <= 0)
            {
                GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("購入可能なアイテムがありません。"));
            }
            else
            {
                RectTransform listDialogRect = (RectTransform)this.listDialogComponent.gameObject.transform;
                listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, addY, 0f);
                GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, this.listDialogComponent.gameObject, LocalizeManager.Instance.Get("【装備品購入】")));
            }
        }
    }

    /// <summary>
    /// Builds the list of sellable held items; tapping a cell opens the shared count dialog in sell
    /// mode.
    /// </summary>
    void showSellItemList()
    {
        float addY = 0;
        var haveList = ItemModel.getSellItemList();
        // Empty or null input shows a message before the shared list is cleared, so an earlier
        // list's cells stay in place.
        if (haveList == null || haveList.Count <= 0)
        {
            GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, LocalizeManager.Instance.Get("売却可能なアイテムを\n持っていません。"));
        }
        else
        {
            listDialogComponent.clearListDialog();
            foreach (ItemModel item in haveList)
            {
                var obj = listDialogComponent.addImageTextButtonListCell(addY);
                var listCell = obj.GetComponent<ImageTextButtonListCell>();
                ItemTable table = item.getTable();
                // Cells are keyed by item id, and the handler reloads the item by that id so it
                // sees the current held count.
                listCell.initCellParameter(item.id, table.name, table.detail, LocalizeManager.Instance.Get("価格：") + table.sellPrice.ToString() + "G", table.getSprite(), (listCell) => {
                    if (isBtnLock)
                    {
                        return;
                    }
                    isBtnLock = true;
                    var sellItem = GameManager.Instance.loadItem(listCell.id);
                    var sellItemTable = sellItem.getTable();
                    // Sell maximum is the held count, without the 999 cap used for buying.
                    confirmCountMax = sellItem.haveCount;
                    confirmCountItemIcon.sprite = sellItemTable.getSprite();
                    confirmCountItemNameText.text = sellItemTable.name;
                    confirmCountTitleText.text = LocalizeManager.Instance.Get("売却数");
                    confirmCountField.text = "1";
                    confirmCount = 1;
                    // selectItemPrice is the sell price, so the live total shows what will be
                    // received.
                    selectItemPrice = sellItemTable.sellPrice;
                    confirmCountText.text = "/ " + confirmCountMax.ToString();
                    priceText.text = LocalizeManager.Instance.Get("合計：") + (selectItemPrice * confirmCount).ToString() + "G";
                    // Buy listeners from an earlier opening are removed before the sell action is
                    // added.
                    confirmCountDialogBtn.onClick.RemoveAllListeners();
                    confirmCountDialogBtnText.text = LocalizeManager.Instance.Get("売却する");
                    confirmCountDialogBtn.onClick.AddListener(() =>
                    {
                        if (Common.IsNullOrWhiteSpace(confirmCountField.text) || !int.TryParse(confirmCountField.text, out int typedCount) || typedCount <= 0)
                        {
                            return;
                        }

                        SoundManager.Instance.PlayOneShotSE("sound/soundeffect-lab/money1");
                        // Calls disShow on the top modal, then once that finishes on whichever
                        // modal is on top next; the sale is applied inside the second callback.
                        GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                            GameManager.Instance.modalDialogList[GameManager.Instance.modalDialogList.Count - 1].disShow(() => {
                                isBtnLock = false;
                                // Money in is sell price times count, and the same count is
                                // removed from the item.
                                GameManager.Instance.addMoney(sellItemTable.sellPrice * confirmCount);
                                GameManager.Instance.addItem(sellItem.id, -confirmCount);
                                if (GameManager.Instance.isJapanese())
                                {
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, sellItemTable.name + "を\n" + confirmCount + "個売却しました。");
                                }
                                else if (GameManager.Instance.isChinese())
                                {
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, "卖了" + confirmCount.ToString() + "个" + sellItemTable.name + "。");
                                }
                                else
                                {
                                    GameManager.Instance.showMessageDialog(this.canvas, this.gameObject, sellItemTable.name + "\n\nSold " + confirmCount.ToString() + " pcs.");
                                }
                                this.header.setHeaderStatus();
                            });
                        });
                    });
                    // Closing the count dialog without selling frees the lock.
                    GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(this.canvas, this.gameObject, this.confirmCountDialog), () => {
                        isBtnLock = false;
                    });
                });
                addY += obj.transform.GetComponent<RectTransform>().sizeDelta.y;
            }

            // Unlike the other lists, no zero-height check is needed, since the empty case was
            // handled at the top.
            RectTransform listDialogRect = (RectTransform)listDialogComponent.gameObject.transform;
            listDialogRect.sizeDelta = new Vector3(listDialogRect.sizeDelta.x, addY, 0f);
            GameManager.Instance.showDialog(GameManager.Instance.createModalDialog(canvas, this.gameObject, listDialogComponent.gameObject, LocalizeManager.Instance.Get("【アイテム売却】")));
        }
    }

    /// <summary>
    /// Shows loadingLock and the global loading indicator; stopLoading must follow on each path.
    /// </summary>
    void startLoading()
    {
        loadingLock.gameObject.SetActive(true);
        GameManager.Instance.startLoadingIndicator();
    }

    /// <summary>
    /// Undoes startLoading: it hides loadingLock and stops the global indicator.
    /// </summary>
    void stopLoading()
    {
        loadingLock.gameObject.SetActive(false);
        GameManager.Instance.stopLoadingIndicator();
    }

    /// <summary>
    /// Sets the shared lock from outside, for example from the character's message callbacks, and
    /// shows it on the header and footer.
    /// </summary>
    public void setBtnLock(bool isBtnLock)
    {
        this.isBtnLock = isBtnLock;
        // The header takes the same lock state, so its buttons follow the footer.
        header.setBtnLock(this.isBtnLock);
        if (this.isBtnLock)
        {
            // Locked footer buttons are faded to 0.4 alpha; their handlers check isBtnLock
            // themselves.
            footerBtn1.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn2.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn3.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn4.image.color = new Color(1f, 1f, 1f, 0.4f);
            footerBtn5.image.color = new Color(1f, 1f, 1f, 0.4f);
        }
        else
        {
            footerBtn1.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn2.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn3.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn4.image.color = new Color(1f, 1f, 1f, 1f);
            footerBtn5.image.color = new Color(1f, 1f, 1f, 1f);
        }
    }
}
