/*
 * Asset that stores questions in a grid database, created from the Create menu.
 */
using TALLELIX.Data.DatabaseSystem;
using UnityEngine;

namespace TALLELIX.GameplaySystems.QuizSystem
{
    [CreateAssetMenu(menuName = "TALLELIX/Database/Grid Quiz", fileName = "Quiz")]
    public class SO_GridQuiz:SO_GridDatabase<S_Question> { }
}
