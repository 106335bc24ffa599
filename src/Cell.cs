/*
 * Component that tags a scene object with an inspector-set CellType, exposed read-only through
 * IResource<CellType>.
 */
using System;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using UnityEngine;

public class Cell : MonoBehaviour, IResource<CellType>
{
    [SerializeField] private CellType _type;
	
    public CellType Type
    {
	    get
	    {
		    return _type;
	    }
    }
}
