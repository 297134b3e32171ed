using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    [System.Serializable]
    public struct S_Question
    {
        //contenuto quesiton
        public string question;
        public List<string> wrongAnswers;
        public string correctAnswer;
        public int correctAnswerPos;
        //Punti guadagnati nel caso
        public float pointsForCorrectAnswer;
        public float pointsForBadlyAnswer;
        //parametri spawn
        public bool answersRandomPosition;

        /// <summary>
        /// Gives the clone its own wrong-answer list, so adding or removing answers in it leaves
        /// the source untouched.
        /// </summary>
        public S_Question GetClone()
        {
            S_Question quizClone = new S_Question()
            {
                question = this.question,
                correctAnswer = this.correctAnswer,
                correctAnswerPos = this.correctAnswerPos,
                wrongAnswers = new List<string>(),
                pointsForCorrectAnswer = this.pointsForCorrectAnswer,
                pointsForBadlyAnswer = this.pointsForBadlyAnswer,
                answersRandomPosition = this.answersRandomPosition,
            };
            foreach (string answer in wrongAnswers) 
            {
                quizClone.wrongAnswers.Add(answer);
            }
            return quizClone;
        }
    }

}
