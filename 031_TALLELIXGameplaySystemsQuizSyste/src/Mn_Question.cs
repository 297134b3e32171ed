/*
 * Holds the question on screen and judges a picked answer. A correct string raises
 * onAnsweredCorrectly with the question's correct-answer points, and a listed wrong string raises
 * onAnsweredBadly with its bad-answer points; both then raise onAnswered. The isResponding flag
 * lets only the first pick count until StopResponding clears it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public class Mn_Question : MonoBehaviour
    {
        private S_Question info;
        private string currentQuestionString;
        [SerializeField]
        public UnityEvent<string, float> onAnsweredCorrectly;
        [SerializeField]
        public UnityEvent<string, float> onAnsweredBadly;
        [SerializeField]
        public UnityEvent <string>onAnswered;
        private bool isResponding;
        public void StartResponding() 
        {
            isResponding = true;

        }
        public void StopResponding()
        {
            isResponding = false;

        }
        public void Init(S_Question _info)
        {
            // When the check fails, info and currentQuestionString keep the previous question's
            // values.
            if (!_info.CheckQuestion())
            {
                return;
            }
            // Stored as a clone, so its wrongAnswers list is not shared with the quiz data.
            info = _info.GetClone();
            currentQuestionString = info.question;
        }
        public S_Question GetInfo()
        {
            return info;
        }
        public void AnswerToQuestion(string answer)
        {
            if (!info.CheckQuestion()||isResponding)
            { 
                return;
            }
            // Set before the events fire, so a second pick made while their handlers run is
            // ignored.
            StartResponding();
            if (info.correctAnswer == answer)
            {
                onAnsweredCorrectly?.Invoke(answer, info.pointsForCorrectAnswer);
                onAnswered?.Invoke(answer);
            }
            else if (info.wrongAnswers.Contains(answer))
            {
                onAnsweredBadly?.Invoke(answer, info.pointsForBadlyAnswer);
                onAnswered?.Invoke(answer);
            }
            else
            {
                Debug.LogError("Error! The answer" + answer + "Is not valid!");
            }
        }

    }
}
