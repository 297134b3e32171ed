/*
 * Each CallAnimator call fires the "MusicReceived" trigger on the Animator of each tracked child.
 * It then activates one child drawn from a shuffled pool, gives it a random speed and starts its
 * ChildMover. Awake records the children active at load and builds the pool, and Start then hides
 * every child, so they reappear one per call. The pool hands out each index once before it is
 * rebuilt and reshuffled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TALLELIX.GameplaySystems.DynamicTrackAudioSystem
{
   public class ParentCaller : MonoBehaviour
   {
      [SerializeField] private float minSpeed = 50f;  // Velocità minima di spostamento
      [SerializeField] private float maxSpeed = 150f; // Velocità massima

      /// <summary>
      /// Filled in Awake, before Start deactivates the children, and read again only when empty.
      /// </summary>
      private List<Transform> activeChildren = new List<Transform>();

      private void Awake()
      {
         RefreshChildren();
      }

      void Start()
      {
         // All'avvio, disattiva tutti i figli
         foreach (Transform child in transform)
         {
            child.gameObject.SetActive(false);
         }
      }
      
      /// <summary>
      /// Indices into activeChildren not yet handed out in the current round.
      /// </summary>
      List<int> remainingIndices = new List<int>();

      private void RefreshChildren()
      {
         activeChildren.Clear();
         foreach (Transform child in transform)
         {
            if (child.gameObject.activeInHierarchy)
               activeChildren.Add(child);
         }

         ResetIndexPool();
      }
      
      private void ResetIndexPool()
      {
         remainingIndices.Clear();
         for (int i = 0; i < activeChildren.Count; i++)
         {
            remainingIndices.Add(i);
         }

         Shuffle(remainingIndices);
      }
      
      private void Shuffle(List<int> list)
      {
         for (int i = list.Count - 1; i > 0; i--)
         {
            // Integer Random.Range excludes its upper bound, so j falls in 0..i, as a Fisher–Yates
            // shuffle needs.
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
         }
      }

      public void CallAnimator()
      {
         if (activeChildren.Count == 0)
         {
            RefreshChildren();
         }

         // Trigger animator
         foreach (Transform t in activeChildren)
         {
            Animator anim = t.GetComponent<Animator>();
            if (anim != null)
            {
               anim.SetTrigger("MusicReceived");
            }
         }

         // Ottieni un indice unico
         if (remainingIndices.Count == 0)
         {
            ResetIndexPool();
         }

         // If there are no active children at all, the pool stays empty and there is nothing to activate.
         if (remainingIndices.Count == 0)
         {
            return;
         }

         int uniqueIndex = remainingIndices[0];
         remainingIndices.RemoveAt(0);

         // Attiva il figlio selezionato
         activeChildren[uniqueIndex].gameObject.SetActive(true);

         // Imposta la velocità random e avvia il movimento
         var mover = activeChildren[uniqueIndex].GetComponent<ChildMover>();
         if (mover != null)
         {
            // Float Random.Range between minSpeed and maxSpeed, 50 to 150 units per second by
            // default.
            float randomSpeed = Random.Range(minSpeed, maxSpeed);
            mover.SetSpeed(randomSpeed);
            mover.StartMovement();
         }
      }


   }
}
