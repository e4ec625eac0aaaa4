/*
 * Builds and edits the vertex, texture-coordinate and index lists of GLMesh objects: grid tiles
 * for a globe or flat map, four-vertex sprite and view quads, and line or segment geometry.
 * createSurface drives the tile path: createTile appends a flat grid with odd dimensions plus its
 * strip indices, applyTexture adds one texture coordinate per grid vertex, and applyProjection can
 * then overwrite the grid's positions with latitude/longitude points converted by ll_to_xyz.
 * ll_to_xyz is the shared conversion from lat/lon to model coordinates, and by default uses
 * SceneController's MESH_SPAN and current screen projection. add_indices always indexes the most
 * recently appended rows*columns vertices, so callers append vertices first and index afterwards.
 * The file also holds a Viewport data class and a struct for interleaved position and texture
 * data.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.ES20;
using LordaRel.XP;
using CoreGraphics;
using OBLADOR;
using LordaRel.IOSLib;
using System.Xml.Linq;
using System.Globalization;

namespace LordaRel.IOSLib
{
    /// <summary>
    /// Every operation is static and works only on the mesh passed in, so an instance carries no
    /// state.
    /// </summary>
    public class Meshing
    {
        public Meshing()
        {

        }

        /// <summary>
        /// The order matters: applyTexture reads the flat grid's Y values in the MERCATOR case, and
        /// applyProjection then replaces those positions.
        /// </summary>
        public static void createSurface( GLMesh mesh, SOURCE_PROJECTION source_projection, SCREEN_PROJECTION screen_projection,
            float span, uint triangleCount, LLPointD org, LLPointD org2, LLPointD mid )
        {
            createTile( mesh, triangleCount, span );
            applyTexture(mesh, source_projection,org, org2 );
            applyProjection( mesh, org, org2, mid, screen_projection );
        }

        /// <summary>
        /// Columns start at 9 and grow by 2, so they stay odd, and rows are forced odd, which
        /// wrapTileVertices needs. Example for 100 triangles: 9x3 gives 32, 11x5 gives 80, 13x5
        /// gives 96, and 15x7 gives 168, so the loop stops at 15 columns by 7 rows.
        /// </summary>
        public static void calcDimensions( uint triangleCount, out uint vertRows, out uint vertColumns )
        {
            vertColumns = 9;  //grid width

            vertRows = 3;

            // Each grid cell holds two triangles, so a grid has 2*(columns-1)*(rows-1) triangles.
            while ( 2 * ( vertColumns - 1 ) * ( vertRows - 1 ) < triangleCount )
            {
                vertColumns += 2;

                // Rows become about half the columns, and one is subtracted when that is even. For
                // example, 13 columns give 6, which becomes 5.
                vertRows = ((vertColumns-1) >> 1);
                vertRows -= (1 - (vertRows % 2));
            }
        }

        /// <summary>
        /// Appends a rows-by-columns grid in the XY plane that runs from -span to +span on both
        /// axes, stores the grid size and span on the mesh, and then appends strip indices for it.
        /// </summary>
        public static void createTile( GLMesh mesh, uint triangleCount, float span )
        {
            uint vertRows, vertColumns;
            uint initial_count;

            // point_increase scales the requested triangle budget before the grid is sized.
            calcDimensions( (uint) (triangleCount * mesh.point_increase), out vertRows, out vertColumns );
            if ( vertRows<2 || vertColumns<2 )
                return;
            
            // This is the vertex count before appending. It is only used to log when the tile is
            // added to a mesh that already has vertices.
            initial_count = (uint) mesh.vertices.Count;

            mesh.span       = span;
            mesh.vertColumns = vertColumns;
            mesh.vertRows    = vertRows;

            // With span 1 and 9 columns, dx is 2/8 = 0.25, so X runs -1, -0.75, ... up to 1.
            double dx      = ( 2 * span ) / ( vertColumns - 1 );
            double startX  =  0 - span;

            double dy      = ( 2 * span ) / ( vertRows - 1 );
            double startY  =  0 - span;

            for ( int y=0; y<vertRows; ++y )
            {
                for ( int x=0; x<vertColumns; ++x )
                {
                    Vector3d vertex = new Vector3d();
                    vertex.X = startX;
                    // Y is negated, so row 0 sits at +span and later rows move downward.
                    vertex.Y = -startY;
                    vertex.Z = (double) 0;
                    mesh.vertices.Add( vertex );
                    startX += dx;
                }
                startY += dy;
                startX  = 0 - span;
            }

            if ( initial_count > 0 )
                OBLADOR.Log.imsg( "meshing createTile" );

            // add_indices works out where this grid starts from the current vertex count, so it
            // must run after all the grid's vertices are added.
            add_indices( mesh, vertRows, vertColumns );
        }

        public static void applyTexture( GLMesh mesh, 
            SOURCE_PROJECTION type, LLPointD org1, LLPointD org2 )
        {
            // go through all vertices and map according to type

            // map vertex vertices to the original resource
            //
            if ( type == SOURCE_PROJECTION.EQUIDISTANT  )
            {
                // Texture coordinates are spread evenly over 0..1 in row-major order, which
                // matches the vertex order from createTile.
                for ( int row=0; row<mesh.vertRows; ++row )
                {
                    for ( int column=0; column<mesh.vertColumns; ++column )
                    {
                        Vector2 tex;
                        tex         = new Vector2();
                        tex.X       = column / (float) (mesh.vertColumns-1);
                        tex.Y       = row / (float) (mesh.vertRows-1);
                        mesh.texpts.Add( tex );
                    }
                }
            }
            else if ( type == SOURCE_PROJECTION.MERCATOR )
            {
                // The texture's vertical axis is treated as linear in Mercator Y between org1
                // (south) and org2 (north).
                double t_south = MathGeo.lat_to_merc( org1.lat );
                double t_north = MathGeo.lat_to_merc( org2.lat );

                for ( int row=0; row<mesh.vertRows; ++row )
                {
                    for ( int column=0; column<mesh.vertColumns; ++column )
                    {
                        int    i  	= (int) (row * mesh.vertColumns + column);
                        Vector3d v  = mesh.vertices[ i ];
                        // A vertex Y of +1 gives a factor of 0 and maps to org1.lat, and -1 gives
                        // 1 and maps to org2.lat. This only covers the full latitude range when
                        // the grid span is 1.
                        float  f_lat 	= (float) ( org1.lat +  (( 0.5 - (v.Y / 2)) * ( org2.lat - org1.lat )) );
                        double t_lat 	= MathGeo.lat_to_merc( f_lat );
                        Vector2 xy;

                        xy 			= new Vector2();
                        xy.X       	= column / (float) (mesh.vertColumns-1);
                        // For a split tile, the texture is assumed to hold two halves: NORTH maps
                        // into 0..0.5 and SOUTH maps into 0.5..1. Any other split value adds the
                        // coordinate with Y left at 0.
                        switch( mesh.split )
                        {
                            case TILE_SPLIT.NONE:
                                xy.Y = (float) ((t_lat - t_south) / (t_north - t_south));
                                break;
                            case TILE_SPLIT.NORTH:
                                xy.Y = (float) ((t_lat - t_south) / (t_north - t_south) / 2 );
                                break;
                            case TILE_SPLIT.SOUTH:
                                xy.Y = (float) ((t_lat - t_south) / (t_north - t_south) / 2 + 0.5 );
                                break;
                        }
                        mesh.texpts.Add( xy );
                    }
                }
            }
        }

        /// <summary>
        /// With NONE, the flat grid from createTile is left as it is. Otherwise each grid vertex is
        /// replaced with a point placed by latitude and longitude.
        /// </summary>
        private static void applyProjection( GLMesh mesh, LLPointD org1, LLPointD org2, LLPointD mid,
            SCREEN_PROJECTION screen_projection )
        {
            if ( screen_projection == SCREEN_PROJECTION.NONE )
            {
                //vertices have been initialized
                return;
            }
            wrapTileVertices( mesh, org1, org2, mid );
        }

        /// <summary>
        /// The tile is skipped when it has fewer than 4 rows or columns, or an even count. A 9x3
        /// grid from calcDimensions therefore stays flat.
        /// </summary>
        private static void wrapTileVertices( GLMesh mesh, LLPointD org1, LLPointD org2, LLPointD mid )
        {
            // grids are assumed to have an odd number of vertRows and columns - otherwise mid cannot be defined

            if ( mesh.vertColumns<4 || mesh.vertRows< 4 || ( mesh.vertColumns % 2 == 0 ) || ( mesh.vertRows % 2 == 0 ))
                return;

            // AH-HA, if it's split the origin has to change appropriately

            if ( mesh.split != TILE_SPLIT.NONE )
            {
                // A split tile covers only half the latitude range, so the midpoint latitude
                // replaces the bound for the half not drawn.
                switch ( mesh.split )
                {
                    case TILE_SPLIT.NORTH:
                        org2.lat = mid.lat;
                        break;
                    case TILE_SPLIT.SOUTH:
                        org1.lat = mid.lat;
                        break;
                }
            }

            // Only the size of the latitude range is kept, and rows step down from org1.lat by
            // that amount.
            double lat_span = ( org2.lat - org1.lat );
            if ( lat_span < 0 )
                lat_span *= -1;

            // A longitude range that crosses the antimeridian is unwrapped. For example, 170 to
            // -170 gives -340 + 360 = 20 degrees.
            double lon_span = ( org2.lon - org1.lon );
            if ( lon_span < 0 )
                lon_span += (double) 360;

            double lon_increment =  lon_span / ( mesh.vertColumns-1);
            double lat_increment = -lat_span / ( mesh.vertRows-1);

            // previous tile centre vertices don't matter, but still need to offset it

            long offset = mesh.vertices.Count - (mesh.vertRows * mesh.vertColumns );
            // The loop targets the last rows*columns vertices, meaning the tile most recently
            // appended, as the offset computed above shows.
            double lat = org1.lat;
            double lon;

            for ( int y=0; y < mesh.vertRows; ++y )
            {
                lon = org1.lon;
                for ( int x=0; x < mesh.vertColumns; ++x )
                {
                    // Vertices are overwritten in place, so the index list from add_indices stays
                    // valid.
                    int index        = (int) (offset + y * mesh.vertColumns + x);              

                    Vector3d vertex  = ll_to_xyz( new LLPointD( lat,lon ) );;
                    mesh.vertices[ index ] = vertex;

                    lon += lon_increment;
                }
                lat += lat_increment;
            }
        }


        /// <summary>
        /// This is a screen-overlay mesh drawn as a triangle strip, with depth testing off and the
        /// model matrix scaled by 0.05.
        /// </summary>
        public static GLMesh sprite_mesh()
        {
            var m 					= new GLMesh();

            m.gl_type 				= GL_TYPE.GL_TRIANGLE_STRIP;
            m.unrotate 				= true;
            m.disable_depth 		= true;   //on top of screen

            float origUnit 		    = 0.05f;
            // The scale is multiplied into object_position, so it adds to any transform already
            // set there.
            m.object_position 	   *= OpenTK.Matrix4.Scale( new Vector3( origUnit, origUnit, origUnit ) );

            return m;
        }

        /// <summary>
        /// This is a track line strip: white, 2 pixels wide and drawn over other geometry.
        /// line_mesh2 is the same without the track type tags and is 1 pixel wide.
        /// </summary>
        public static GLMesh line_mesh()
        {
            var m                   = new GLMesh
            {
                gl_type   			= GL_TYPE.GL_LINE_STRIP,
                mesh_type           = MESH_TYPE.TRACK,
                type      			= MeshType.TRACK,
                disable_depth 		= true,   //on top of screen
                lineColor 		    = new Vector4(1,1,1,1),
                lineWidth 		    = 2,
            };

            return m;
        }

        public static GLMesh line_mesh2()
        {
            var m                   = new GLMesh
            {
                gl_type   			= GL_TYPE.GL_LINE_STRIP,
                disable_depth 		= true,   //on top of screen
                lineColor 		    = new Vector4(1,1,1,1),
                lineWidth 		    = 1,
            };

            return m;
        }

        /*  For views - this probably should be in a derived class??? */

        public static GLMesh view_mesh()
        {
            // view_aligned marks the quad as laid out in view space, and the frame overload also
            // records the layer rectangle.
            var m 					= new GLMesh();
            m.gl_type   			= GL_TYPE.GL_TRIANGLE_STRIP;

            m.view_aligned          = true;

            return m;
        }

        public static GLMesh view_mesh( CGRect frame )
        {
            GLMesh m                = view_mesh();
            m.layer_Frame           = frame;
            return m;
        }

        /*  Sprite - where vertices get filled 
        */

		public static void createSprite( MMesh mmesh, LLPointD ll, float size, bool label )
		{
			// The label variant uses a fixed width of 128, with height given by size, and offsets
			// the quad to the right of and above the point instead of centring it.
			createSprite( mmesh.cur_mesh, ll, new pix_coord(mmesh.atlas_coords), new CGSize(128, size), new CGPoint(size * 0.4f, -size * 1.1f));
		}

		
        /// <summary>
        /// The MMesh overloads add to mmesh.cur_mesh and take texture coordinates from the MMesh's
        /// atlas_coords through the pix_coord delegate. Other overloads centre the quad on the
        /// point by offsetting it by half its size.
        /// </summary>
        public static void createSprite( MMesh mmesh, LLPointD ll, float size )
        {
            createSprite( mmesh.cur_mesh, ll, new pix_coord(mmesh.atlas_coords), new CGSize(size, size), new CGPoint( (- size) / 2, (- size) / 2 ));
        }

        public static void createSprite( MMesh mmesh, LLPointD ll, CGSize size )
        {
            createSprite( mmesh.cur_mesh, ll, new pix_coord(mmesh.atlas_coords), size, new CGPoint( (- size.Width) / 2, (- size.Height) / 2 ));
        }

        public static void createSprite( MMesh mmesh, LLPointD ll, CGSize size, CGPoint offset_pix )
        {
            createSprite( mmesh.cur_mesh, ll, new pix_coord(mmesh.atlas_coords), size, offset_pix );
        }


        /* Was required to offset sprites in a repeating pattern over track  */

        public static void createSprite( GLMesh mesh, LLPointD ll, CGSize size, CGPoint offset_pix )
        {
            // With no atlas callback, the corners get raw texture coordinates (0,0), (1,0), (0,1)
            // and (1,1).
            createSprite( mesh, ll, null, size, offset_pix );
        }


        public static void createSprite( GLMesh mesh, LLPointD ll, CGSize size )
        {
            createSprite( mesh, ll, null, size, new CGPoint((-size.Width/2), (-size.Height/2)) );
        }


        public static void createSprite( GLMesh mesh, LLPointD ll, float size )
        {
            createSprite( mesh, ll, null, new CGSize(size, size), new CGPoint( (- size) / 2, (- size) / 2 ));
        }


        // MAIN METHOD - 4 Sprite vertices
        //
        public delegate Vector2 pix_coord( double r, double c );		

		/// <summary>
		/// Appends a 2x2 quad whose vertices are local pixel-based offsets. Each vertex also gets
		/// the anchor's world position in mesh.offsets, so the quad is placed at the point when
		/// drawn.
		/// </summary>
		public static void createSprite( GLMesh mesh, LLPointD ll, pix_coord atlas_cb, CGSize size, CGPoint offset_pix )
        {
            uint cols = 2, rows = 2;

			// Pixel sizes are scaled by 1/32 and then by WORLD_SPAN. For example, a 32-pixel
			// sprite with offset -16 spans x from -0.5 to 0.5 before the WORLD_SPAN scale.
			float tex_increment = 0.03125f;
			
            // Uses the current screen projection through the default ll_to_xyz.
            Vector3d pt 	= ll_to_xyz( ll );
            Vector3 origin 	= new Vector3 ( (float) pt.X, (float) pt.Y, (float) pt.Z );

            // Offsets and sizes are kept as fractions of the 32-pixel unit until the vertices are
            // built.
            CGPoint rel_offset = 
                new CGPoint( offset_pix.X * (float) tex_increment, offset_pix.Y * (float) tex_increment );
            CGSize  rel_size    =
                new CGSize( size.Width * (float) tex_increment, size.Height * (float) tex_increment );

            Vector2 tex;
            double x, y = (double) rel_offset.Y;

            // Vertices are built row by row, left then right, which is the layout add_indices
            // expects for a 2x2 grid.
            for ( int r=0; r < rows; ++r )      //rows
            {
                x = (double) rel_offset.X;
                for ( int c=0; c < cols; ++c )  //columns
                {
                    // better dimensions?
                    mesh.vertices.Add ( new Vector3d( x * SceneController.WORLD_SPAN, -y * SceneController.WORLD_SPAN, 0 ) );
                    mesh.offsets.Add( origin );

					// The callback receives column then row, so (c, r) picks the corner within the
					// atlas cell.
					tex = atlas_cb != null ? atlas_cb((double) c, (double) r ) 
						: new Vector2( c, r );
					

                    mesh.texpts.Add( tex );
                    x += (double) rel_size.Width;
                }
                y += (double) rel_size.Height;
            }

            add_indices( mesh, rows, cols );
        }

        /// <summary>
        /// Builds a quad from the mesh's own bounds. The other overload takes any size.
        /// </summary>
        public static void createView( GLMesh mesh )
        {
            createView( mesh, mesh.my_Bounds.Size );
        }


        /// <summary>
        /// Appends a quad from (0,0) to (width,-height) in view units, with corner texture
        /// coordinates, then indexes it as a 2x2 strip.
        /// </summary>
        public static void createView( GLMesh mesh, CGSize size )
        {
            uint cols = 2, rows = 2;
            double x, y;

            CGPoint origin  = new CGPoint(0, 0);
            CGSize  size3d  = new CGSize( size.Width, size.Height );

            y = (double) origin.Y;

            for ( int r=0; r < rows; ++r )
            {
                x = (double) origin.X;
                for ( int c=0; c < cols; ++c )
                {
                    // better dimensions?
                    mesh.vertices.Add ( new Vector3d( x, -y, 0 ) );
                    mesh.texpts.Add( new Vector2( c, (float) r ) );
                    x += (double) size3d.Width;
                }
                y += (double) size3d.Height;
            }

            add_indices( mesh, rows, cols );
        }

        //          8       9         10       11
        //          *--------*---------*--------*
        //          |     ./ |       ./|       ./|
        //          |  ./    |    ./   |    ./   |
        //          |./      | ./      | ./      |
        //          *--------*---------*--------*
        //          4       5         6         7   j
        //          |     ./ |       ./|       ./|   i
        //          |  ./    |    ./   |    ./   |   i  1st  4 7 4 5 8 9 zero-area
        //          |./      | ./      | ./      |   |  2nd  5 8 5 6 9 10 zero-area
        //          *--------*---------*--------*   |  3rd 
        //          0        1         2         3  \./


        public static void add_indices( GLMesh mesh, uint vertRows, uint vertColumns )
        {
            // Meshes drawn without indices get nothing here, and vertices alone define their
            // strips.
            if ( !mesh.use_indices )
                return;

            long total = mesh.vertices.Count;
            // offset is the first vertex of the grid just appended. It is 0 when the grid is the
            // only geometry in the mesh.
            long offset= (total - (vertRows * vertColumns));

            // Repeating the previous last vertex and the new first vertex links this grid to
            // earlier strips with zero-area triangles.
            if ( offset > 0 )
            {
                // zero-area triangles -- hide them

                mesh.indices.Add( (uint) (offset-1) );
                mesh.indices.Add( (uint) (offset ) );
            }

            //go through rows

            for ( int j=0; j<vertRows; ++j )
            {
                // Each strip pairs a row with the row above it, so indexing starts at row 1.
                if ( j==0 )             // skip first row
                    offset += vertColumns;
                else
                {
                    // From the third row on, two repeated indices end the previous strip and
                    // restart at the left of the row above. For a 4x3 grid the result is
                    // 0,4,1,5,2,6,3,7, 7,4, 4,8,5,9,6,10,7,11.
                    if ( j>1 )
                    {
                        //add zero-area degenerate triangles 2 vertices from last/first pointers
                        //
                        mesh.indices.Add( (uint)(offset-1) );                       // last element
                        mesh.indices.Add( (uint)(offset-vertColumns) );             //first element of previous row
                    }

                    //go through columns and create 2 triangles from each row of 2 squares

                    for ( int i=0; i<vertColumns; ++i )
                    {
                        // Each column adds the vertex in the upper row and then the one below it,
                        // giving two triangles per cell.
                        mesh.indices.Add( (uint) (offset+i-vertColumns) );
                        mesh.indices.Add( (uint) (offset+i) );
                    }
                    offset += vertColumns;
                }
            }
        }


        // Segmentation

        //Segments pass through mesh but don't have vertices - they are only endpoints
        //Subsequently, that initialization has already been done, Chartmesh, MapMesh etc
        //So, add the geometry a second time

        public static void createSegment( GLMesh mesh, float span, SEGMENT_TYPE type, int nseg )
        {
            // Point tables are stored as latitude, longitude pairs, two floats per point.
            float[] built_in      = { -38, 173, -38,174, -37,174, -30,177, -47,174, -47,160, -70,174, -90,160 };
            float[] vertical      = { -89, -179, -89,179, 90,180, 90,-180, -90,-180 };
            int   num_points      = 0;
            float[] pts_in        = built_in;

            // SEG_TEST reads only the first 4 pairs of the built-in table.
            if ( type == SEGMENT_TYPE.SEG_TEST ) {
                num_points  = 4;
                pts_in      = built_in;
            }
            else if ( type == SEGMENT_TYPE.SEG_OUTLINE ) {
                // load_segments fills both the point array and the count by reference.
                ChartOutlines.load_segments( ref pts_in, ref num_points);
            }
            else if ( type == SEGMENT_TYPE.SEG_TRACK ) {
                // track_load returns latitude/longitude pairs, so the point count is half the
                // array length.
                pts_in      = track_load();
                num_points  = pts_in.Length / 2;
            }
            else if ( type == SEGMENT_TYPE.OUTLINE_2D ) {
                pts_in      = vertical;
                num_points  = 2;
            }

            // Any other type leaves num_points at 0, so nothing is added.
            int vinc = 2;                //vertex increment
            for ( int i=0; i<num_points; i++ ) 
            {
                mesh.vertices.Add( ll_to_xyz( new LLPointD( pts_in[ i*vinc ], pts_in[ i*vinc+1 ] )));
                // Indices count from 0 for this call, so they match the vertex positions only when
                // the mesh started empty.
                mesh.indices.Add( (ushort) i );
            }
        }


        /// <summary>
        /// Adds one line segment between two track points. This only works on a non-indexed
        /// GL_LINES mesh, and any other mesh only gets a log message.
        /// </summary>
        public static void segment_add( GLMesh mesh, TrackPoint p1, TrackPoint p2 )
        {
            float span            = SceneController.MESH_SPAN;
            Vector3d v1           = ll_to_xyz( new LLPointD( p1.lat, p1.lon ) );
            Vector3d v2           = ll_to_xyz( new LLPointD( p2.lat, p2.lon ));

            // Two vertices per segment, without indices, is the layout GL_LINES reads.
            if ( mesh.use_indices || mesh.gl_type != GL_TYPE.GL_LINES ) {
                OBLADOR.Log.imsg( "INVALID CODEPATH" );
            }
            else {
                mesh.vertices.Add( v1 );
                mesh.vertices.Add( v2 );
                // mesh_dirty marks that the vertex data has changed.
                mesh.mesh_dirty       = true;
            }
        }

        /// <summary>
        /// The two-argument form lets a caller choose the projection. The one-argument form uses
        /// SceneController's current one, and both use MESH_SPAN as the radius.
        /// </summary>
        public static Vector3d ll_to_xyz( LLPointD ll, SCREEN_PROJECTION screen_projection )
        {
            Vector3d vertex     = new Vector3d();
            ll_to_xyz( ll, ref vertex, SceneController.MESH_SPAN, screen_projection );
            return vertex;
        }

        public static Vector3d ll_to_xyz( LLPointD ll )
        {
            Vector3d vertex     = new Vector3d();
            ll_to_xyz( ll, ref vertex, SceneController.MESH_SPAN, SceneController.screen_projection );
            return vertex;
        }

        // this is all in one dimensional terms - the vector dimension is the X of the span hypotenuse
        public static void ll_to_xyz( LLPointD ll, ref Vector3d vertex, float span, SCREEN_PROJECTION screen_projection )
        {
            // Spherical: the point lies on a sphere of radius span, and all three axes are then
            // scaled by WORLD_SPAN.
            if ( screen_projection == SCREEN_PROJECTION.SPHERICAL ) {
                double y             = span * Math.Sin( MathStd.toradians( ll.lat ) );
                // The radius of the circle of latitude is sqrt(span² − y²), which equals
                // span·cos(lat).
                double sub           = Math.Sqrt( span *span - y *y );        // adjust for skewness (squared apart) of north/south
                // Longitude is measured as 180 − lon. For lon 0 the angle is 180°, giving x = -sub
                // and z ≈ 0, and for lon 90 it gives x ≈ 0 and z = sub.
                double sub_rads      = MathStd.toradians( 180 - ll.lon  ) ;        
                double x             = sub * Math.Cos( sub_rads );
                double z             = sub * Math.Sin( sub_rads );

                vertex.Y            = y * SceneController.WORLD_SPAN;
                vertex.X            = x * SceneController.WORLD_SPAN;
                vertex.Z            = z * SceneController.WORLD_SPAN;
            }
            else if ( screen_projection == SCREEN_PROJECTION.MERCATOR ) {
                // Mercator: Y comes from the Mercator-adjusted latitude capped by MERC_MAX,
                // divided by 90. X is the same as in the flat case.
                vertex.Y            = MathGeo.lat_equid_to_mercator( ll.lat, TiledEarth.MERC_MAX ) / 90;
                vertex.X            = ( (ll.lon / 180.0) * 2.0) + 2.0;            // extended from -2 THRU RIGHT to + 2 for 360 lon width
                vertex.Z            = 0;
            }
            else {      //FLAT
                // Flat: latitude ±90 maps to ±1, and longitude -180, 0 and 180 maps to X = 0, 2
                // and 4.
                vertex.Y            = ll.lat / 90;
                vertex.X            = ( (ll.lon / 180.0) * 2.0) + 2.0;      // extended from -2 THRU RIGHT to + 2 for 360 lon width
                vertex.Z            = 0;
            }
        }

        // Line-specific

        public static void line_add( GLMesh mesh, Vector3d p1, Vector3d p2 )
        {
            // Each index is the vertex's position in the whole vertex list, so indexed lines stay
            // correct however many vertices came before. line_add_simple adds only the vertices.
            mesh.vertices.Add( p1 );
            mesh.indices.Add( (ushort)(mesh.vertices.Count-1 ));
            mesh.vertices.Add( p2 );
            mesh.indices.Add( (ushort)(mesh.vertices.Count - 1 ));
        }

        public static void line_add_simple( GLMesh mesh, Vector3d p1, Vector3d p2 )
        {
            mesh.vertices.Add( p1 );
            mesh.vertices.Add( p2 );
        }

        public static void create2D( GLMesh mesh, SEGMENT_TYPE type, double[] pts_in )
        {
            // The fallback outline is a closed rectangle from x 0 to 4 and y -1 to 1, which
            // matches the flat projection's range. The fifth point repeats the first to close it.
            double[] built_in      = { 0,1, 4,1, 4,-1, 0,-1, 0,1 };
            int   num_points      = 0;

            // A non-empty pts_in always wins. An empty array with any type other than OUTLINE_2D
            // adds nothing.
            if ( pts_in.Length > 0 ) {
                num_points        = pts_in.Length/2;
            }
            else if ( type == SEGMENT_TYPE.OUTLINE_2D ) {
                pts_in            = built_in;
                num_points        = pts_in.Length/2;
            }

            int vinc = 2;                //vertex increment
            for ( int i=0; i<num_points; i++ ) 
            {
                Vector2 ll    = new Vector2( (float) pts_in[ i * vinc ], (float) pts_in[ i * vinc + 1 ] );
                Vector3d vertex  = new Vector3d();
                seg_set( ll, ref vertex );
                mesh.vertices.Add( vertex );
                mesh.indices.Add( (ushort) i );
            }
        }

        /// <summary>
        /// The values are copied directly as X and Y with no projection, so create2D points are
        /// already in model coordinates.
        /// </summary>
        static void seg_set( Vector2 ll, ref Vector3d vertex )
        {
            vertex.Y                = ll.Y ;
            vertex.X                = ll.X;
            vertex.Z                = 0;
        }

        // track_load 'manually'

        static float[] track_load(  )
        {
            XNamespace xmlns    = (XNamespace) "http://www.opengis.net/kml/2.2";
            string coords       = "";
            List<Vector2> pt_list = new List<Vector2>();

            // The KML resource is loaded from the app bundle, and only the first Placemark named
            // exactly "Track" is used.
            string kml_file     = MainSpace.App.resource( "boi.kml" );
            XDocument doc       = XDocument.Load( kml_file );
            var placemarks      =
                doc.Element( xmlns + "kml" ).Element( xmlns + "Document" ).Elements( xmlns + "Placemark" );
            foreach ( var placemark in placemarks )
            {
                var name = placemark.Element( xmlns + "name" );
                // A placemark with no name element is skipped. If no placemark matches, coords
                // stays empty and the method returns an empty array.
                if ( name != null && name.Value != null && name.Value == "Track" )
                {
                    coords      =
                        placemark.Element( xmlns + "LineString" ).Element( xmlns + "coordinates" ).Value;
                    break;
                }
            }

            // Only tuples separated by newlines are read, because coords is split on newline
            // characters alone.
            string[] lines      = coords.Split( "\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
            foreach ( var s in lines )
            {
                string s2       = s.Trim();
                string[] words  = s2.Split( ",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
                // KML tuples are longitude,latitude,altitude, so any line without exactly three
                // fields is ignored.
                if ( words.Length != 3 )    // invalid string
                    continue;

                // array doubles
                pt_list.Add( new Vector2( float.Parse( words[0], CultureInfo.InvariantCulture ), float.Parse( words[1], CultureInfo.InvariantCulture ) ) );
            }

            // impedance conversion only
            float[] pts_in =  new float[ pt_list.Count * 2 ];
            int i = 0;
            foreach ( var pt in pt_list )
            {
                // The order is swapped to latitude, longitude, which is what createSegment reads.
                pts_in[ i++ ] = pt.Y;
                pts_in[ i++ ] = pt.X;
            }
            return pts_in;
        }
		
		
		// main add_texture method
		//
		//  Remaps the mesh texture coordinates into the texture's atlas cell
		
		public static void remesh_to_atlas( GLMesh mesh, GLTexture texture )
		{
			// Without an atlas, texture coordinates are left as they are.
			TexAtlas atlas	= texture.atlas;
			if ( atlas==null )
				return;
			

			// new technique - basically accept them already remapped
			var texpts 	=  new List< Vector2 >();
			var atlas_xy = texture.oc;
			Log.imsg("OC2={0},{1}", atlas_xy.X, atlas_xy.Y );
			
			foreach( Vector2 pt in mesh.texpts )
			{
				Vector2 pt2 = pt;
				int div = atlas.ATLAS_PARTS;
				
				// Each coordinate is shrunk into the texture's cell. For example, with ATLAS_PARTS
				// 4, cell oc (1,2) and point (0.5,1), the result is (0.375, 0.75). Each call
				// shrinks the current coordinates again.
				pt2.X = (float) atlas_xy.X / (float) div + pt2.X / div;
				pt2.Y = (float) atlas_xy.Y / (float) div + pt2.Y / div;  
				
				//note: not flipping it around
				
				texpts.Add( pt2 );		
			}
			// A new list replaces the old one, so anything holding the old list does not see the
			// change.
			mesh.texpts	= texpts;

		}
		
		
		//	New approach, use one quad for both objects
	
		public static void remove_sprite( GLMesh mesh )
		{
			//  This will have to change when indices are used because those reference indices of vertices
			if ( mesh.indices.Count == 0 )
			{
				// Removes the oldest sprite's four entries from the front of vertices, texpts and
				// offsets. Each list must hold at least four entries, or RemoveAt throws.
				for ( int i=0;i<4; i++ )
				{
					mesh.vertices.RemoveAt( 0 );
					mesh.texpts.RemoveAt( 0 );
					mesh.offsets.RemoveAt( 0 );
				}
			}
			else
			{
				for ( int i=0; i<4; i++ )
				{
					mesh.vertices.RemoveAt( 0 );
					mesh.texpts.RemoveAt( 0 );
					mesh.offsets.RemoveAt( 0 );
				}
				// In the indexed case, six index entries are also removed from the front.
				for ( int i=0; i<6; i++ )
				{
					mesh.indices.RemoveAt( 0 );
				}
			}
			// mesh_dirty is set so the changed buffers are picked up.
			mesh.mesh_dirty = true;		//indicate the mesh has changed
		}
    }


	/// <summary>
	/// This is a plain data holder with public fields only, and none of the code here reads or
	/// writes them.
	/// </summary>
	public class Viewport
	{
		// Technique for re-setting xport transforms (viewport unchanged)
		//		This outright replaces the transform
		//
		public bool reuse_transform;
		public bool full_recalculate;
		public bool transform_only;

        public ivec2 LowerLeft;
        public ivec2 glport_xsize;

		public int w, h;
		
		public Quaterniond Orientation;

		public GL_TYPE gl_type;
		public int indices;
		
		public bool fadeIn;
		public float animatedAlpha;
		public float latest_animate;
	}
	
	// For the GL ES2 Shader program
		
	// http://stackoverflow.com/questions/7504682/interleave-positions-and-texture-coordinates-in-single-buffer-with-opengl-es2-c
	
	public struct inter_leaved
	{
		/// <summary>
		/// The fields are laid out in order: position X, Y, Z and then texture X, Y. That is five
		/// floats, giving a 20-byte stride for each interleaved vertex.
		/// </summary>
		public float	vert_x;
		public float	vert_y;
		public float	vert_z;
		public float	tex_x;
		public float	tex_y;

		/// <summary>
		/// Texture coordinates start at zero until set_tex is called.
		/// </summary>
		public inter_leaved( float vert_x, float vert_y, float vert_z )
		{
			this.vert_x = vert_x;
			this.vert_y = vert_y;
			this.vert_z = vert_z;		
			this.tex_x = this.tex_y = 0;
		}

		public void set_tex( float tex_x, float tex_y )
		{
			this.tex_x	= tex_x;
			this.tex_y	= tex_y;
		}
	}
}
