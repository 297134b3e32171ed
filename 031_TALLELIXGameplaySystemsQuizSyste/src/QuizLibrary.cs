/*
 * Sums the per-question point values of a quiz, giving the score when every answer is correct and
 * the score when every answer is wrong.
 */
using UnityEngine;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public static class QuizLibrary
    {
        public static float MaximumPointsReachable(this S_Quiz quiz)
        {
            float result = 0;
            foreach (S_Question Q in quiz.questions) {
                result += Q.pointsForCorrectAnswer;
            }
            return result;
        }
        public static float MinimumPointsReachable(this S_Quiz quiz)
        {
            float result = 0;
            foreach (S_Question Q in quiz.questions)
            {
                result += Q.pointsForBadlyAnswer;
            }
            return result;
        }
    }
}
