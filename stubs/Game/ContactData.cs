// Stand-in for the game's ContactData.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ContactData
{
}
