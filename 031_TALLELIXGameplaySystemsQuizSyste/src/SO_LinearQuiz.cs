/*
 * Asset that stores whole quizzes in a simple database, read by Mn_QuizManager.
 */
using TALLELIX.Data.DatabaseSystem;
using UnityEngine;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    [CreateAssetMenu(menuName = "TALLELIX/Database/Linear Quiz", fileName = "Quiz")]
    public class SO_LinearQuiz : SO_SimpleDatabase<S_Quiz>{}
}
