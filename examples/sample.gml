<?xml version="1.0" encoding="utf-8"?>
<mpss:Mappoint xmlns:gml="http://www.opengis.net/gml" xmlns:mpss="http://www.shapetool.example/mpss">
  <mpss:Shape gml:id="Field">
    <mpss:lineColor>255</mpss:lineColor>
    <mpss:fillColor>65280</mpss:fillColor>
    <gml:extentOf><gml:Polygon><gml:outerBoundaryIs><gml:LinearRing>
      <gml:coordinates>51,-3 51,-2.5 50.5,-2.5 50.5,-3</gml:coordinates>
    </gml:LinearRing></gml:outerBoundaryIs></gml:Polygon></gml:extentOf>
  </mpss:Shape>
  <mpss:Shape gml:id="Road">
    <mpss:lineColor>16711680</mpss:lineColor>
    <mpss:fillColor>-1</mpss:fillColor>
    <gml:extentOf><gml:LineString>
      <gml:coordinates>50.6,-2.9 50.7,-2.7 50.9,-2.6</gml:coordinates>
    </gml:LineString></gml:extentOf>
  </mpss:Shape>
  <mpss:Pin gml:id="Farm">
    <mpss:Description>Open daily</mpss:Description>
    <gml:Point><gml:pos>50.75,-2.75</gml:pos></gml:Point>
  </mpss:Pin>
  <mpss:Pin gml:id="Mill">
    <mpss:Description></mpss:Description>
    <gml:Point><gml:pos>51.2,-2.2</gml:pos></gml:Point>
  </mpss:Pin>
</mpss:Mappoint>
