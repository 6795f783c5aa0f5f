/*
 * Shows a damage string as a row of bouncing characters in five Text slots, then holds, fades and
 * releases itself. start splits the string into characters, places them in slots centered on the
 * third, marks used slots READY and unused ones END, and picks an ANIMEn state from the count.
 * Update drives one state machine per frame: it first reveals the used slots one after another
 * with a 0.03-second delay each, then moves each bouncing slot through wordAnime. When every slot
 * reaches END it waits 0.3 seconds, fades all five to transparent, and hands the object to
 * PrefabManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupDamageText : MonoBehaviour
{
    /// <summary>
    /// With five characters Word1 holds the highest-order one and Word5 the last; fewer characters
    /// fill the middle slots.
    /// </summary>
    public Text Word1;
    public Text Word2;
    public Text Word3;
    public Text Word4;
    public Text Word5;
    /// <summary>
    /// Characters assigned by start; each is copied into its slot only once that slot's delay has
    /// passed.
    /// </summary>
    private string str1;
    private string str2;
    private string str3;
    private string str4;
    private string str5;
    /// <summary>
    /// Time spent in SLEEP, reset by wordAnime when the last slot finishes.
    /// </summary>
    private float sleepTime;

    /// <summary>
    /// ANIME1 to ANIME5 give the number of characters shown and so which slots Update moves; SLEEP,
    /// FADEOUT and END follow in order, and NONE means idle.
    /// </summary>
    private enum POPUP_ANIME
    {
        ANIME1,
        ANIME2,
        ANIME3,
        ANIME4,
        ANIME5,
        SLEEP,
        FADEOUT,
        END,
        NONE
    };

    /// <summary>
    /// Per-slot state; END also marks slots that are not used, so the all-END check in wordAnime
    /// can pass with fewer than five characters.
    /// </summary>
    private enum WORD_ANIME
    {
        READY,
        UP,
        DOWN,
        END
    };

    //各単語のアニメーションステート
    private WORD_ANIME WordAnime1 = WORD_ANIME.END;
    private WORD_ANIME WordAnime2 = WORD_ANIME.END;
    private WORD_ANIME WordAnime3 = WORD_ANIME.END;
    private WORD_ANIME WordAnime4 = WORD_ANIME.END;
    private WORD_ANIME WordAnime5 = WORD_ANIME.END;

    private POPUP_ANIME animeStatus = POPUP_ANIME.NONE;

    /// <summary>
    /// Per-slot reveal timers, reset to zero by start.
    /// </summary>
    private float delayAnimeTime1;
    private float delayAnimeTime2;
    private float delayAnimeTime3;
    private float delayAnimeTime4;
    private float delayAnimeTime5;

    private void Update()
    {
        switch (animeStatus)
        {
            // Idle after release or before the first start; nothing is animated or faded.
            case POPUP_ANIME.NONE:
                return;
            case POPUP_ANIME.ANIME1:
            case POPUP_ANIME.ANIME2:
            case POPUP_ANIME.ANIME3:
            case POPUP_ANIME.ANIME4:
            case POPUP_ANIME.ANIME5:
                //最初の単語アニメーション開始
                if (this.delayAnimeTime1 > 0.03f)
                {
                    if (WordAnime1 == WORD_ANIME.READY)
                    {
                        Word1.text = str1;
                        WordAnime1 = WORD_ANIME.UP;
                    }
                } else
                {
                    this.delayAnimeTime1 += Time.deltaTime;
                    break;
                }


                //各単語にディレイを掛けて次の単語のアニメーションを開始する
                if (this.delayAnimeTime2 > 0.03f)
                {
                    if (WordAnime2 == WORD_ANIME.READY)
                    {
                        Word2.text = str2;
                        WordAnime2 = WORD_ANIME.UP;
                    }
                } else
                {
                    this.delayAnimeTime2 += Time.deltaTime;
                    break;
                }

                if (this.delayAnimeTime3 > 0.03f)
                {
                    if (WordAnime3 == WORD_ANIME.READY)
                    {
                        Word3.text = str3;
                        WordAnime3 = WORD_ANIME.UP;
                    }
                } else
                {
                    this.delayAnimeTime3 += Time.deltaTime;
                    break;
                }

                if (this.delayAnimeTime4 > 0.03f)
                {
                    if (WordAnime4 == WORD_ANIME.READY)
                    {
                        Word4.text = str4;
                        WordAnime4 = WORD_ANIME.UP;
                    }
                } else
                {
                    this.delayAnimeTime4 += Time.deltaTime;
                    break;
                }

                if (this.delayAnimeTime5 > 0.03f)
                {
                    if (WordAnime5 == WORD_ANIME.READY)
                    {
                        Word5.text = str5;
                        WordAnime5 = WORD_ANIME.UP;
                    }
                } else {
                    this.delayAnimeTime5 += Time.deltaTime;
                    break;
                }

                break;
            default:
                break;
        }

        // Each ANIMEn case moves exactly the slots start set to READY; a READY slot is passed in
        // but left untouched until its text is revealed and it becomes UP.
        switch (animeStatus)
        {
            case POPUP_ANIME.ANIME1:
                wordAnime(Word3, ref WordAnime3);
                break;
            case POPUP_ANIME.ANIME2:
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                break;
            case POPUP_ANIME.ANIME3:
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                wordAnime(Word4, ref WordAnime4);
                break;
            case POPUP_ANIME.ANIME4:
                wordAnime(Word1, ref WordAnime1);
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                wordAnime(Word4, ref WordAnime4);
                break;
            case POPUP_ANIME.ANIME5:
                wordAnime(Word1, ref WordAnime1);
                wordAnime(Word2, ref WordAnime2);
                wordAnime(Word3, ref WordAnime3);
                wordAnime(Word4, ref WordAnime4);
                wordAnime(Word5, ref WordAnime5);
                break;
            // Holds the finished number for 0.3 seconds before fading.
            case POPUP_ANIME.SLEEP:
                this.sleepTime += Time.deltaTime;
                if(this.sleepTime > 0.3f)
                    {
                    this.animeStatus = POPUP_ANIME.FADEOUT;
                }
                break;
            case POPUP_ANIME.FADEOUT:
                // Alpha drops by 0.05 per frame, not per second, so fading from 1 takes about 20
                // frames at any frame rate.
                Word1.color = new Color(Word1.color.r, Word1.color.g, Word1.color.b, Word1.color.a - 0.05f);
                Word2.color = new Color(Word2.color.r, Word2.color.g, Word2.color.b, Word2.color.a - 0.05f);
                Word3.color = new Color(Word3.color.r, Word3.color.g, Word3.color.b, Word3.color.a - 0.05f);
                Word4.color = new Color(Word4.color.r, Word4.color.g, Word4.color.b, Word4.color.a - 0.05f);
                Word5.color = new Color(Word5.color.r, Word5.color.g, Word5.color.b, Word5.color.a - 0.05f);
                // The fade ends only when all five slots are at zero alpha or below; start gives
                // them one color, so they reach it together.
                if (Word1.color.a <= 0)
                {
                    if (Word2.color.a <= 0)
                    {
                        if (Word3.color.a <= 0)
                        {
                            if (Word4.color.a <= 0)
                            {
                                if (Word5.color.a <= 0)
                                {
                                    this.animeStatus = POPUP_ANIME.END;
                                }
                            }
                        }
                    }
                }
                break;
            case POPUP_ANIME.END:
            default:
                // Setting NONE after the release makes later frames return at the first switch.
                PrefabManager.Instance.ReleaseGameObject(gameObject);
                this.animeStatus = POPUP_ANIME.NONE;
                break;
        }

    }

    /// <summary>
    /// Moves one slot through its bounce and, when the last slot finishes, moves the whole popup
    /// into SLEEP.
    /// </summary>
    private void wordAnime(Text word, ref WORD_ANIME wordAnime)
    {
        // Despite its name, posX holds the slot's local y position.
        float posX = word.transform.localPosition.y;
        if (wordAnime == WORD_ANIME.UP)
        {
            // Trace from y 0: UP steps to 5, 10 and 15; at 15 the test passes and the state turns
            // to DOWN, which steps back through 10, 5 and 0 and ends at 0.
            if (posX > 10)
            {
                wordAnime = WORD_ANIME.DOWN;
            }
            else
            {
                word.transform.localPosition = new Vector2(word.transform.localPosition.x, word.transform.localPosition.y + 5);
            }
        }
        else if (wordAnime == WORD_ANIME.DOWN)
        {
            if (posX <= 0)
            {
                wordAnime = WORD_ANIME.END;
                // Only the slot that ends last finds all five at END, so SLEEP is entered once and
                // sleepTime is zeroed then.
                if (this.WordAnime1 == WORD_ANIME.END &&
                    this.WordAnime2 == WORD_ANIME.END &&
                    this.WordAnime3 == WORD_ANIME.END &&
                    this.WordAnime4 == WORD_ANIME.END &&
                    this.WordAnime5 == WORD_ANIME.END)
                    {
                    this.sleepTime = 0;
                    this.animeStatus = POPUP_ANIME.SLEEP;
                    }
            }
            else
            {
                word.transform.localPosition = new Vector2(word.transform.localPosition.x,word.transform.localPosition.y - 5);
            }
        }
    }

    /// <summary>
    /// Resets the timers, texts and colors, then sets the slot strings and states from the
    /// characters of damage; the slot positions and sleepTime are not reset here.
    /// </summary>
    public void start(string damage, Color color)
    {
        this.delayAnimeTime1 = 0;
        this.delayAnimeTime2 = 0;
        this.delayAnimeTime3 = 0;
        this.delayAnimeTime4 = 0;
        this.delayAnimeTime5 = 0;
        Word1.text = string.Empty;
        Word2.text = string.Empty;
        Word3.text = string.Empty;
        Word4.text = string.Empty;
        Word5.text = string.Empty;
        Word1.color = color;
        Word2.color = color;
        Word3.color = color;
        Word4.color = color;
        Word5.color = color;
        // Characters come back last first, so index 0 is the final character of damage.
        List<string> damageList = slice_digit(damage);
        // Examples: "1234" gives slots 1 to 4 the values 1, 2, 3, 4 in ANIME4; "56" fills slots 2
        // and 3 in ANIME2; "7" uses slot 3 alone. With six or more characters only the last five
        // are shown.
        if (damageList.Count > 4)
        {
            this.str1 = damageList[4];
            this.str2 = damageList[3];
            this.str3 = damageList[2];
            this.str4 = damageList[1];
            this.str5 = damageList[0];
            WordAnime1 = WORD_ANIME.READY;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.READY;
            WordAnime5 = WORD_ANIME.READY;
            this.animeStatus = POPUP_ANIME.ANIME5;
        }
        else if(damageList.Count > 3)
        {
            this.str1 = damageList[3];
            this.str2 = damageList[2];
            this.str3 = damageList[1];
            this.str4 = damageList[0];
            this.str5 = string.Empty;
            WordAnime1 = WORD_ANIME.READY;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.READY;
            WordAnime5 = WORD_ANIME.END;
            this.animeStatus = POPUP_ANIME.ANIME4;
        }
        else if(damageList.Count > 2)
        {
            this.str1 = string.Empty;
            this.str2 = damageList[2];
            this.str3 = damageList[1];
            this.str4 = damageList[0];
            this.str5 = string.Empty;
            WordAnime1 = WORD_ANIME.END;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.READY;
            WordAnime5 = WORD_ANIME.END;
            this.animeStatus = POPUP_ANIME.ANIME3;
        }
        else if (damageList.Count > 1)
        {
            this.str1 = string.Empty;
            this.str2 = damageList[1];
            this.str3 = damageList[0];
            this.str4 = string.Empty;
            this.str5 = string.Empty;
            WordAnime1 = WORD_ANIME.END;
            WordAnime2 = WORD_ANIME.READY;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.END;
            WordAnime5 = WORD_ANIME.END;
            this.animeStatus = POPUP_ANIME.ANIME2;
        }
        else
        {
            // damage needs at least one character here, because damageList[0] is read even when
            // the list is empty.
            this.str1 = string.Empty;
            this.str2 = string.Empty;
            this.str3 = damageList[0];
            this.str4 = string.Empty;
            this.str5 = string.Empty;
            WordAnime1 = WORD_ANIME.END;
            WordAnime2 = WORD_ANIME.END;
            WordAnime3 = WORD_ANIME.READY;
            WordAnime4 = WORD_ANIME.END;
            WordAnime5 = WORD_ANIME.END;
            this.animeStatus = POPUP_ANIME.ANIME1;
        }
    }
    /// <summary>
    /// Counts decimal digits by dividing by ten until zero, e.g. 305 becomes 30, 3, 0 for a count
    /// of 3; zero returns 1, and a negative number returns 0 because the loop never runs.
    /// </summary>
    int digit_length(int num)
    {
        if(num == 0)
        {
            return 1;
        }
        int count = 0;
        while (num > 0)
        {
            num /= 10;
            count++;

        }
        return count;
    
}

    /// <summary>
    /// 数字を一桁づつに分割する
    /// </summary>
    /// <param name="num">数字</param>
    /// <returns>一桁づつ格納された配列(1の位から入る)</returns>
    private List<string> slice_digit(string num)
    {
        // Reads the string from its end, one character per entry, with no check that it is a
        // digit; "123" yields 3, 2, 1.
        List<string> slicedNum = new List<string>();
        for (int i = 1; i <= num.Length; i++)
        {
            //一桁を取り出して格納
            slicedNum.Add(num[num.Length - i].ToString());
        }
        return slicedNum;
    }
}
