/*
 * Declares an empty public model manager class with no members.
 */
using UnityEngine;
using Ionic.Zip;

public class CMD5_ModelManager
{
}
