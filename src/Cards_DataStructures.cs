/*
 * Plain data for the card game: a card's UI object with suit and value, display settings for
 * special cards and suits, the game-event states, and the special-card types.
 */
using UnityEngine;
[System.Serializable]
public class Card
{
    public RectTransform @object;
    /// <summary>
    /// At 0 or above it indexes the per-suit piles and slots; below 0 it marks a special card.
    /// </summary>
    public int suit;
    public int nominal;
}

[System.Serializable]
public class SpecialCardInfo
{
    public string caption;
    public Sprite image = new Sprite();
    public SpecialCardType type;
    public int quantity = 0;
    public Color color = Color.white;
}

[System.Serializable]
public class Suit
{
    public Sprite image = new Sprite();
    public Color color = Color.white;
}

public enum GameEvent
{
    None = 0,
    PullCard,
    Fail,
    Take,
    SpecialCard,
    PassTurn,
    Win,
    Lose,
    GameOver,
    Restart
}

/// <summary>
/// No type is 0, because a special card's suit is its type negated.
/// </summary>
public enum SpecialCardType
{
    StealCard = 1,
    StealToPool = 2
}
