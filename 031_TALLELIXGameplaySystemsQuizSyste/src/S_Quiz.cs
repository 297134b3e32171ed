/*
 * Serializable quiz data: a list of questions and a flag that draws them in random order. GetClone
 * builds the per-run copy that Mn_QuizController plays. It chooses how many questions to keep and
 * copies each one, so a run leaves the stored data unchanged.
 */
using System;
using System.Collections.Generic;
using UnityGamesToolkit.Runtime;
using UnityEngine;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    [Serializable]
    public struct S_Quiz
    {
        [SerializeField] public bool randomPositions;
        [SerializeField] public List<S_Question> questions;
        
        /// <summary>
        /// Returns a copy holding up to questionCnt cloned questions, taken in shuffled order when
        /// randomPositions is set; without a custom count it keeps all the questions.
        /// </summary>
        public S_Quiz GetClone(int minQuestions, int maxQuestions, bool useRandomCount)
        {
            S_Quiz quiz = new S_Quiz();
            quiz.randomPositions = this.randomPositions;
            quiz.questions = new List<S_Question>();

            int questionCnt = this.questions.Count;
            if (useRandomCount)
            {
                // Equal bounds give exactly that count; swapped bounds are still accepted, with
                // the draw made between them the other way round.
                if (minQuestions == maxQuestions)
                {
                    questionCnt = minQuestions;
                }
                else if (minQuestions > maxQuestions)
                {
                    // The int overload of Random.Range leaves out its upper bound, hence the +1;
                    // e.g. min 5 and max 3 draw 3, 4 or 5.
                    questionCnt = UnityEngine.Random.Range(maxQuestions, minQuestions + 1);
                }
                else
                {
                    questionCnt = UnityEngine.Random.Range(minQuestions, maxQuestions + 1);
                }
                
                // Caps the draw; e.g. a request for 8 with 6 stored questions keeps 6.
                if (questionCnt > this.questions.Count)
                {
                    questionCnt = this.questions.Count;
                    UnityEngine.Debug.LogWarning("The number of questions in the quiz is less than the minimum number of questions.");
                }
            }
            
            // Shuffles a copy of the list, so the stored order stays as authored.
            List<S_Question> questionsCopy = new List<S_Question>(this.questions);
            if(randomPositions)
            {
                questionsCopy.Shuffle();
            }
            // Keeps the first questionCnt entries; a negative count gives an empty quiz.
            for (int i = 0; i < questionCnt && i < questionsCopy.Count; i++)
            {
                quiz.questions.Add(questionsCopy[i].GetClone());
            }

            return quiz;
        }
    }
}
