/*
 * Declares three public classes, and none of them has any members.
 */
using UnityEngine;

public class CUI_Shop {
	
}


public class C3DGroup 
{

}

public class CModelIDFilenamesManager
{
}
