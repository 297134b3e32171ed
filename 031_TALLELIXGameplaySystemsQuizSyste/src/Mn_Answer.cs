/*
 * One answer button of the quiz UI. It stores its owning question and the string it shows, passes
 * a click on to that question, and plays a timed color feedback on its image. After the wait it
 * restores the image's first color and, unless told not to, raises an end event that reaches the
 * UI manager singleton, which hides the layout and asks for the next question. Init must run
 * before any click, since OnClick calls into questionOwner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    public class Mn_Answer : MonoBehaviour
    {
        [SerializeField]
        private Image feedbackImage;
        [SerializeField]
        public UnityEvent OnStartCorrectlyFeedback;
        [SerializeField]
        public UnityEvent OnStartBadlyFeedback; 

        private UnityEvent<Mn_Answer> OnEndAnswerFeedback = new UnityEvent<Mn_Answer>();
        private Mn_Question questionOwner;
        private string answerString;
        private Color startingColor = Color.white;

        public void Start()
        {
            // Keeps the color set in the scene so each feedback can restore it; Start needs
            // Mn_QuizUiManager.Instance to exist already.
            startingColor = feedbackImage.color;
            OnEndAnswerFeedback.AddListener(Mn_QuizUiManager.Instance.HandleEndAnswerFeedback);
        }
        public void Init(Mn_Question _questionOwner, string _answerString)
        {
            questionOwner = _questionOwner;
            answerString = _answerString;
        }
        public void OnClick()
        {
            questionOwner.AnswerToQuestion(answerString);
        }
        /// <summary>
        /// Passing callEvent false lets the correct button be shown beside a wrong pick while only
        /// the wrong button's feedback ends the question.
        /// </summary>
        public void OnCorrectlyFeedback(Color color, float feedbackTime,bool callEvent = true) 
        {
            OnStartCorrectlyFeedback?.Invoke();
            StartCoroutine(CorrectlyFeedback(color, feedbackTime, callEvent));
        }
        public void OnBadlyFeedback(Color color,float feedbackTime)
        {
            OnStartBadlyFeedback?.Invoke();
            StartCoroutine(BadlyFeedback(color, feedbackTime));
        }
        private IEnumerator CorrectlyFeedback(Color newColor, float feedbackTime, bool callEvent = true) 
        {
            feedbackImage.color = newColor;
            // The wait uses scaled time, so a zero time scale holds the feedback color until time
            // runs again.
            yield return new WaitForSeconds(feedbackTime);
            ResetStartingColor();
            if (callEvent)
            {
                OnEndAnswerFeedback?.Invoke(this);
            }
        }
        private void ResetStartingColor()
        {
            feedbackImage.color = startingColor;
        }
        private IEnumerator BadlyFeedback(Color newColor, float feedbackTime)
        {
            feedbackImage.color = newColor;
            yield return new WaitForSeconds(feedbackTime);
            ResetStartingColor();
            OnEndAnswerFeedback?.Invoke(this);
        }
        public string GetAnswerString()
        {
            return answerString;
        }
    }
}
