/*
 * Extension checks on an S_Question's answer strings. They count the answers a question offers,
 * count how often a string appears among the wrong answers, and find a question whose correct
 * answer is also listed as wrong or whose wrong answers repeat. CheckQuestion combines the two
 * tests, logs an error and returns false when either is true; Mn_Question calls it before using a
 * question.
 */
using UnityEngine;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public static class AnswerLibrary
    {
        public static int AnswerNumber(this S_Question question)
        {
            // The correct answer plus each wrong answer; e.g. three wrong answers give 4, which
            // the UI manager uses as its layout key.
            return question.wrongAnswers.Count + 1;

        }
        public static int GetAnswerCount(this S_Question question, string answer) 
        {
            int count = 0;
            foreach (string ans in question.wrongAnswers)
            {
                if (ans == answer)
                {
                    count++;
                }
            }
            return count;
        }
        public static bool HasMultipleEqualAnswer(this S_Question question)
        {
            foreach (string ans in question.wrongAnswers)
            {
                // Each string is counted against the whole list, itself included, so a count above
                // 1 means a repeat; e.g. {"a","b","a"} gives 2 for the first "a".
                if (question.GetAnswerCount(ans) > 1)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool HasCorrectAnswerInWrongAnswers(this S_Question question)
        {
            foreach(string ans in question.wrongAnswers)
            {
                if (ans == question.correctAnswer)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool CheckQuestion(this S_Question question)
        {
            if(question.HasCorrectAnswerInWrongAnswers() || question.HasMultipleEqualAnswer())
            {
                Debug.LogError("Error! The question " + question.question + "Has no correct answer in the wrong answers or has multiple equal answers!");
                return false;
            }
            else
            {
                return true;
            }
        }

    }
}
