/*
 * Adds a type id and an index to the scaler fields, both defaulting to -3.
 */
using UnityEngine;

public class Tield : TieldScaler {
    public int tieldTypeId = -3;
    public int tieldIndex = -3;
}
