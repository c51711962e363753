using UnityEngine;

///Permet de définir les bornes d'un indice à partir des bornes stockées dans un enregistrement.
///Les bornes de l'enregistrement : positions paires pour les minimums par indice; impaires pour les maximums.
///pour ce faire : 
///-vérifie que le minimum de l'indice est inférieur ou égal à son maximum, sinon l'indice n'est pas vérifiable.
///la valeur minimum est la plus basse des minimum parmi les indices précédents + l'indice actuel
///la valeur maximum est la plus haute des maximum parmi les incides précédents + l'indice actuel
public class ClueSystemBoundsCalculator
{
    /// <summary>
    /// Holds the recording passed to the latest BoundsFor call; the helpers read from it.
    /// </summary>
    ClueSystemRecording recording;

    public ClueSystemBoundsCalculator() { }
    
    //Retourne soit les bornes d'un indice, soit null si l'indice n'est pas vérifiable.
    public int[] BoundsFor(ClueSystemRecording recording, int which)
    {
        this.recording = recording;
        // Clues are numbered from 1. For example, with bounds {3,5,1,4}, clue 2 gives {1,5}: the
        // lowest minimum and the highest maximum over clues 1 and 2.
        return ClueHasValidBounds(which) ? new int[] { MinBoundUpTo(which), MaxBoundUpTo(which) } : null;
    }

    private bool ClueHasValidBounds(int clue)
    {
        return MinBoundFor(clue) <= MaxBoundFor(clue);
    }

    //Tells what's the minimum value the clue indicate
    private int MinBoundFor(int clue)
    {
        // Clue n's minimum is at index 2n-2 and its maximum at 2n-1; clue 0 or a clue past the
        // array's end throws.
        return recording.clueBounds[(clue - 1) * 2];
    }
    //Tells what's the maximum value the clue indicate
    private int MaxBoundFor(int clue)
    {
        return recording.clueBounds[(clue * 2) - 1];
    }
    ///Tells what's the minimum value the clues show from 1 to "which" including "which".
    private int MinBoundUpTo(int clue)
    {
        // Starts at int.MaxValue so the first clue's minimum always replaces it; with clue below 1
        // the loop never runs and this value is returned.
        int minClue = int.MaxValue;
        for (int i = 1; i <= clue; i++)
        {
            minClue = MinBoundFor(i) < minClue ? MinBoundFor(i) : minClue;
        }
        return minClue;
    }
    //Inverse de la fonction ci-dessus
    private int MaxBoundUpTo(int clue)
    {
        int maxClue = int.MinValue;
        for (int i = 1; i <= clue; i++)
        {
            maxClue = MaxBoundFor(i) > maxClue ? MaxBoundFor(i) : maxClue;
        }
        return maxClue;
    }

}
