using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour
{
    public string pictureId;

    Image front, back, picture;
    bool isTurning;
    bool frontDisplayed; //whether or not the front of the card is deplayed (true) or hidden (false)
    GameManager gm;

    // Use this for initialization
    void Awake()
    {
        Image[] comps = GetComponentsInChildren<Image>();
        foreach (Image comp in comps)
        {
            if (comp.name == "frontImg")
            {
                front = comp;
            }
            if (comp.name == "backImg")
            {
                back = comp;
            }
            if (comp.name == "picture")
            {
                picture = comp;
            }
        }

        // A flip shrinks the shown face to zero width and then grows the hidden one, so the front
        // begins collapsed.
        front.rectTransform.localScale = new Vector3(0, 1, 1); //the fronts is not displayed on start
        gm = GameManager.instance;
    }

    public void init(string picToLoad, Sprite backSprite, bool isCustomTheme)
    {
        pictureId = picToLoad;
        if (isCustomTheme)
        {
            // Custom themes load their image from a file named after the picture id; built-in ones
            // load it from Resources.
            gm.loadPicture(picture, "customData/" + pictureId + ".png");
        }
        else
        {
            picture.overrideSprite = Resources.Load<Sprite>("Sprites/" + pictureId);
        }
        back.overrideSprite = backSprite;
    }

    //called when the card is clicked
    public void onClick()
    {
        // Blocked while the manager locks cards, during a flip, or once the front is showing, so a
        // face-up card can't be flipped back by a click.
        if (!gm.cardsLocked && !isTurning && !frontDisplayed)
        {
            StartCoroutine(turnOverRoutine());
        }
    }

    //forces the card to turn
    public void forceTurnOver()
    {
        // Skips the click checks, so a face-up card can be turned back over, for example after a
        // mismatch.
        StartCoroutine(turnOverRoutine());
    }

    //fades the cards so we can be sure they won't be clicked
    public void fade()
    {
      back.CrossFadeAlpha(0.5f, 0.5f, true);
      front.CrossFadeAlpha(0.5f, 0.5f, true);
      picture.CrossFadeAlpha(0.5f, 0.5f, true);
    }

    //animation
    IEnumerator turnOverRoutine()
    {
        if (!frontDisplayed)
        {
            // Registered before the animation starts, so the manager sees the card while it is
            // still flipping.
            gm.registerTurn(this); //only register the card if it is turned onto the front
        }

        Image shownFace = frontDisplayed ? front : back;
        Image hiddenFace = frontDisplayed ? back : front;

        isTurning = true;

        gm.sound.RandomizeSfx(gm.cardFlips.ToArray());

        //shrink anm
        while (shownFace.rectTransform.localScale.x > 0)
        {
            // At 7 units per second each half of the flip lasts about 1/7 s; overshoot is clamped
            // to exactly 0 or 1.
            shownFace.rectTransform.localScale -= new Vector3(7f * Time.deltaTime, 0, 0);
            if (shownFace.rectTransform.localScale.x < 0)
            {
                shownFace.rectTransform.localScale = new Vector3(0, 1f, 1f);
            }
            yield return new WaitForEndOfFrame();
        }

        //grow anm
        while (hiddenFace.rectTransform.localScale.x < 1)
        {
            hiddenFace.rectTransform.localScale += new Vector3(7f * Time.deltaTime, 0, 0);
            if (hiddenFace.rectTransform.localScale.x > 1)
            {
                hiddenFace.rectTransform.localScale = new Vector3(1, 1f, 1f);
            }
            yield return new WaitForEndOfFrame();
        }

        isTurning = false;

        // Toggled only when the grow finishes, so isTurning stays true for the whole flip.
        frontDisplayed = !frontDisplayed; //inverts the "front/hidden" state of the card
    }
}
