/*
 * Updates two ratings after a game with the Elo formula, moving each rating by its K-factor times
 * the gap between an adjusted score and the expected score. The adjusted score starts at 1 for the
 * winner and 0 for the loser, then adds capped bonuses for special wins and subtracts a capped
 * penalty for bad moves, clamped to 0..1.
 */
using System;
using UnityEngine;

public static class EloRating
{
    public static void CalculateNewRatings(
        ref int ratingA, ref int ratingB,
        bool playerAWon,
        int badMovesA, int badMovesB,
        int wonBy16A, int wonBy16B,
        int wonBy24A, int wonBy24B,
        int wonBy4AndLastA, int wonBy4AndLastB)
    {
        // K-factors anhand Stärke
        int kA = GetKFactor(ratingA);
        // K shrinks as rating rises, so strong players move less per game.
        int kB = GetKFactor(ratingB);

        // Basiswerte
        float baseScoreA = playerAWon ? 1f : 0f;
        // Exactly one player gets 1, the other 0; draws are not represented.
        float baseScoreB = 1f - baseScoreA;

        // Dynamisch gewichtete Boni/Mali
        float dynamicWeightA = playerAWon ? 1f : 0.1f;
        // Caps: three 16-wins (0.15), two 24-wins (0.2), three 4-and-last wins (0.09). The
        // winner's score is clamped at 1, so the winner's bonus only offsets a bad-move penalty.
        float bonusA = (Mathf.Min(wonBy16A * 0.05f, 0.15f) +
                        Mathf.Min(wonBy24A * 0.1f, 0.2f) +
                        Mathf.Min(wonBy4AndLastA * 0.03f, 0.09f)) * dynamicWeightA;

        // The loser's bonus counts one tenth, so at most 0.044 lifts a loss above 0.
        float dynamicWeightB = playerAWon ? 0.1f : 1f;
        float bonusB = (Mathf.Min(wonBy16B * 0.05f, 0.15f) +
                        Mathf.Min(wonBy24B * 0.1f, 0.2f) +
                        Mathf.Min(wonBy4AndLastB * 0.03f, 0.09f)) * dynamicWeightB;

        // Malus für schlechte Züge pro Spieler
        float malusA = Mathf.Min(badMovesA * 0.02f, 0.30f);
        // 0.02 per bad move, reaching the 0.30 cap at 15 moves.
        float malusB = Mathf.Min(badMovesB * 0.02f, 0.30f);

        float adjustedScoreA = Mathf.Clamp(baseScoreA + bonusA - malusA, 0f, 1f);
        float adjustedScoreB = Mathf.Clamp(baseScoreB + bonusB - malusB, 0f, 1f);

        // Erwartungswerte
        double expectedA = 1.0 / (1.0 + Math.Pow(10, (ratingB - ratingA) / 400.0));
        double expectedB = 1.0 / (1.0 + Math.Pow(10, (ratingA - ratingB) / 400.0));

        // Debug Logging
        Debug.Log($"[ELO CALCULATION]");
        Debug.Log($"Player A: baseScore={baseScoreA}, bonus={bonusA}, malus={malusA}, adjustedScore={adjustedScoreA}, expected={expectedA}");
        Debug.Log($"Player B: baseScore={baseScoreB}, bonus={bonusB}, malus={malusB}, adjustedScore={adjustedScoreB}, expected={expectedB}");
        Debug.Log($"Old Ratings - A: {ratingA}, B: {ratingB}");

        // Neue Ratings berechnen
        ratingA = (int)Math.Round(ratingA + kA * (adjustedScoreA - expectedA));
        ratingB = (int)Math.Round(ratingB + kB * (adjustedScoreB - expectedB));

        Debug.Log($"New Ratings - A: {ratingA}, B: {ratingB}");
    }

    /// <summary>
    /// Bands: below 1200 is 40, 1200 to 1799 is 32, 1800 to 2199 is 24, 2200 and up is 16.
    /// </summary>
    private static int GetKFactor(int rating)
    {
        if (rating < 1200) return 40;
        if (rating < 1800) return 32;
        if (rating < 2200) return 24;
        return 16;
    }
}
