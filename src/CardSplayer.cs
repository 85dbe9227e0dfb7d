/*
 * Fans a row of UI cards. Refresh takes a snapshot of the children that are active and not named
 * "ignore", and it has to be called again whenever the children change. Update then rebuilds the
 * layout from that snapshot every frame: cards are spaced horizontally and in depth, cards on one
 * side of the middle tilt and rise step by step, the other side mirrors them, and the row is
 * centred.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardSplayer : MonoBehaviour
{
    List<RectTransform> children;
    public float rotationAmount;
    public float verticalOffset;
    public float horizontalOffset;
    public float depthOffset;
    public int fudge;
    
    public void Refresh() {
        children = new List<RectTransform>();
        
        for (int i = 0; i < this.transform.childCount; i++) {
            RectTransform rect = this.transform.GetChild(i) as RectTransform;
            if (rect.gameObject.activeInHierarchy && rect.gameObject.name != "ignore")
                children.Add(rect);
        }

    }
    private void Update() {
        if (children == null || children.Count == 0)
            return;

        SplayDemCards(children);
    }
    void SplayDemCards(List<RectTransform> cards) {
        bool isEven = (cards.Count % 2) == 0;
        // The pivot index: 4 cards give 2, and 5 cards also give 2, the middle card.
        int piv = isEven ? cards.Count / 2 : (cards.Count - 1) / 2;

        float vOff = 0f;
        float rot = 0;

        for (int i = 0; i < cards.Count; i++) {
            cards[i].transform.localEulerAngles = new Vector3(0, 0, 0);
            cards[i].anchoredPosition3D = new Vector3(horizontalOffset * i, 0, depthOffset * i);
        }

        // With 5 cards, indices 3 and 4 get rotations r and 2r and lifts v and 2v, the loop below
        // gives indices 1 and 0 the values -r and -2r, and index 2 stays flat; with 4 cards,
        // indices 2,3 and 1,0 split the same way.
        for (int i = piv + (isEven ? 0 : 1); i < cards.Count; i++) {


            vOff += verticalOffset;
            rot += rotationAmount;
            cards[i].transform.localEulerAngles = new Vector3(0, 0, rot);
            cards[i].anchoredPosition += new Vector2(0, vOff);
        }
        rot = 0;
        vOff = 0;

        for (int i = piv - 1; i >= 0; i--) {
            rot -= rotationAmount;
            vOff += verticalOffset;

            cards[i].transform.localEulerAngles = new Vector3(0, 0, rot);
            cards[i].anchoredPosition += new Vector2(0, vOff);
        }


        // Centres the row on the midpoint of the first and last card: with horizontalOffset 100
        // and 5 cards at x 0..400, c is 200 and the cards end up at -200..200.
        var a = cards[cards.Count - 1].anchoredPosition.x;
        var b = cards[0].anchoredPosition.x;
        float c = (a + b) / 2;

        for (int i = 0; i < cards.Count; i++) {
            cards[i].anchoredPosition += new Vector2(-c, 0);
        }
    }
}
