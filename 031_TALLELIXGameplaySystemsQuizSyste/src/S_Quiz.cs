using System;
using System.Collections.Generic;
using UnityEngine;
using UnityGamesToolkit.Runtime;
using Random = UnityEngine.Random;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    [Serializable]
    public struct S_Quiz
    {
        public List<S_Question> questions;
        public bool randomPositions;
        /// <summary>
        /// With useCustomCount only the questions GetElementsInPeriod returns for the min and max
        /// bounds are copied; otherwise all are.
        /// </summary>
        public S_Quiz GetClone(int minQuestions, int maxQuestions, bool useCustomCount) 
        {   
            S_Quiz quizClone = new S_Quiz() 
            {
                questions = new List<S_Question>(),
                randomPositions = this.randomPositions,
            };
            if (useCustomCount)
            {
                var tmpList = questions.GetElementsInPeriod(minQuestions, maxQuestions);
                foreach(var question in tmpList) 
                { 
                    quizClone.questions.Add(question);
                }
            }
            else
            {
                foreach (S_Question question in questions)
                {
                    quizClone.questions.Add(question);
                }
            }
            return quizClone;
        }
    }
}
