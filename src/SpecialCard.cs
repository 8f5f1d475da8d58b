using UnityEngine;
/// <summary>
/// Plays a special card for the side whose turn it is: it takes the top card of the suit picked on
/// the other side, into its own pile (StealCard) or into the pool (StealToPool).
/// </summary>
public class SpecialCard
{
    public int pickedSlot = -1;

    private Cards_GameLogic game;

    public SpecialCard(Cards_GameLogic _game)
    {
        this.game = _game;
    }

    public virtual void Process(SpecialCardType _type)
    {
        // In two-player mode player 2 takes from player 1.
        System.Collections.Generic.List<Card>[] ownCards = this.game.playerTurn ? this.game.playerCards : this.game.enemyCards;
        System.Collections.Generic.List<Card>[] otherCards = this.game.playerTurn ? this.game.enemyCards : this.game.playerCards;
        Vector2[] ownSlots = this.game.playerTurn ? this.game.playerSlots : this.game.enemySlots;

        // The card has an effect only when the other side holds a card and, for StealToPool, the
        // pool has a free slot.
        bool possible = false;
        for (int i = 0; i < otherCards.Length; i++)
            possible = possible || otherCards[i].Count > 0;
        possible = possible && (_type == SpecialCardType.StealCard || this.game.inPool < this.game.poolCards.Length);

        // Waits for a pick; the game calls again every frame until one is made.
        if (possible && this.pickedSlot < 0)
        {
            this.game.CallSpecialEvent(true);
            return;
        }

        this.game.CallSpecialEvent(false);
        // Cleared before the steal, so that a stolen card that busts the pool can still set Fail.
        this.game.ResetEvent();

        if (possible && otherCards[this.pickedSlot].Count > 0)
        {
            int suit = this.pickedSlot;
            if (_type == SpecialCardType.StealCard)
            {
                Card card = otherCards[suit][0];
                otherCards[suit].RemoveAt(0);
                this.game.TransferCard(card, ownCards[suit], ownSlots[suit], true, true, null);
            }
            else
                this.game.CardToPool(otherCards[suit], 0);

            // Each pile shows only its top card, the one that scores.
            if (otherCards[suit].Count > 0)
                otherCards[suit][0].@object.gameObject.SetActive(true);
            for (int i = 0; i < ownCards[suit].Count; i++)
                ownCards[suit][i].@object.gameObject.SetActive(i == 0);

            this.game.playerScore = this.game.CountScore(this.game.playerCards);
            this.game.enemyScore = this.game.CountScore(this.game.enemyCards);
        }
        this.pickedSlot = -1;
    }
}
