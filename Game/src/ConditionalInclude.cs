/*
 * Adds args and defines string arrays to ConditionalBase; no behaviour here.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ConditionalInclude : ConditionalBase
{
    public string[] args;
    public string[] defines;
}
