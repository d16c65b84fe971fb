/*
 * Shop item that keeps the IAPObject it was initialized with after base setup.
 */
using UnityEngine;

using SIS;

public class GarmentIAPItem : IAPItem {

	public IAPObject IAPObject;

	public override void Init( IAPObject obj) {
		base.Init (obj);
		this.IAPObject = obj;
	}
}
