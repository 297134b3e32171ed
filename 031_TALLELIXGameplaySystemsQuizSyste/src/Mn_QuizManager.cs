/*
 * Picks a quiz from a linear database asset (the first, a random one or one by ID), hands it to
 * the quiz controller and shows its first question. EndQuiz matches the controller's onEndedQuiz
 * signature; it compares the final points with minimumPointsForWin and raises onWin or onLose. It
 * is virtual, so a subclass can replace this ending.
 */
using TALLELIX.Data.DatabaseSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityGamesToolkit.Runtime;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public class Mn_QuizManager : MonoBehaviour
    {
        [SerializeField]    
        private SO_LinearQuiz linearQuizDatabase;
        [SerializeField]
        private Mn_QuizController quizController;
        [SerializeField]
        private float minimumPointsForWin;
        [SerializeField]
        public UnityEvent onWin;
        [SerializeField]
        public UnityEvent onLose;
        public void StartWithFirstQuiz()
        {
            S_Quiz currentQuiz = linearQuizDatabase.GetElements()[0].GetInfo();
            quizController.Init(currentQuiz);
            // Init must come first, since PrepareNewQuestion reads the queue that Init fills.
            quizController.PrepareNewQuestion();
        }
        public void StartWithRandomQuiz() 
        {
            S_Quiz currentQuiz = linearQuizDatabase.GetElements().RandomElement().GetInfo();
            quizController.Init(currentQuiz);
            quizController.PrepareNewQuestion();
        }
        public void StartWithIDQuiz(string ID)
        {
            // GetElement returns a pair whose second item is the stored quiz.
            S_Quiz currentQuiz = linearQuizDatabase.GetElement(ID).Item2.GetInfo();
            quizController.Init(currentQuiz);
            quizController.PrepareNewQuestion();
        }
        public virtual void EndQuiz(Mn_QuizController quizController, float maxPoints, float minimumPoints, float currentPoints)
        {
            CheckWinCondition(currentPoints);
        }
        private void CheckWinCondition(float currentPoints)
        {
            // A score equal to the threshold wins; e.g. 10 points against a threshold of 10 raises
            // onWin.
            if (currentPoints >= minimumPointsForWin)
            {
                onWin.Invoke();
            }
            else
            {
                onLose.Invoke();
            }
        }
    }
}
