/*
 * Accumulates schema layers: each DeserializeLayer call parses one byte block through TSchemaLayer
 * and appends it in call order.
 */
using System.Collections.Generic;

namespace ElbeZa.Entities
{
    public class DelphiTSchema
    {
        public List<TSchemaLayer> layerList = new List<TSchemaLayer>();

        public void DeserializeLayer(byte[] data)
        {
            TSchemaLayer layer = TSchemaLayer.Deserialize(data);
            layerList.Add(layer);
        }
    }
}
