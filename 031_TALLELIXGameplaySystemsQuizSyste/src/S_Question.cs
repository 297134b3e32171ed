using System;
using System.Collections.Generic;
using TALLELIX.UtilitySystems.CopyPasteSystem;
using UnityEngine;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    [Serializable]
    public struct S_Question
    {
        // The question that will be asked to the player
        [SerializeField, CopyPaste] public string question;
        // The answers that are not correct that the player can choose
        [SerializeField, CopyPaste] public List<string> wrongAnswers;
        // The correct answer that the player must choose
        [SerializeField, CopyPaste] public string correctAnswer;
        // Position of the correct answer in the list of answers
        [SerializeField] public int correctAnswerPos;
        // The points that the player will gain if he chooses the correct answer
        [SerializeField, CopyPaste] public float pointsForCorrectAnswer;
        // The points that the player will lose if he chooses a wrong answer
        [SerializeField, CopyPaste] public float pointsForBadlyAnswer;
        // Indicate if the answers need to be in random positions or not
        [SerializeField] public bool answersRandomPosition;
        
        /// <summary>
        /// Returns a copy whose wrongAnswers is a new list, so edits to the copy's answers leave
        /// the source untouched.
        /// </summary>
        public S_Question GetClone()
        {
            S_Question question = new S_Question();
            question.question = this.question;
            question.wrongAnswers = new List<string>();
            // A default S_Question has no list yet; its clone gets an empty one.
            foreach (string answer in this.wrongAnswers ?? new List<string>())
            {
                question.wrongAnswers.Add(answer);
            }
            question.correctAnswer = this.correctAnswer;
            question.correctAnswerPos = this.correctAnswerPos;
            question.pointsForCorrectAnswer = this.pointsForCorrectAnswer;
            question.pointsForBadlyAnswer = this.pointsForBadlyAnswer;
            question.answersRandomPosition = this.answersRandomPosition;
            return question;
        }
    }
}
